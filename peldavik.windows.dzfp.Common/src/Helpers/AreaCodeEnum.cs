/*
 * Looks up Chinese region names by code in a fixed table of two-digit codes plus a few four-digit
 * codes. An exact match is tried first, then the code's first two digits.
 */
using System;

namespace peldavik.windows.dzfp.Common.Helpers
{
    class AreaCodeEnum
    {
        /// <summary>
        /// Scanned in this order, and the first equal code wins. Only the first two entries have a
        /// non-empty spaced name, and the lookups return only the plain name.
        /// </summary>
        static AreaCode[] codes = {
        new AreaCode("11","北京","北    京"),
        new AreaCode("12","天津","天    津"),
        new AreaCode("13","河北",""),
        new AreaCode("14","山西",""),
        new AreaCode("15","内蒙古",""),
        new AreaCode("21","辽宁",""),
        new AreaCode("22","吉林",""),
        new AreaCode("23","黑龙江",""),
        new AreaCode("31","上海",""),
        new AreaCode("32","江苏",""),
        new AreaCode("33","浙江",""),
        new AreaCode("34","安徽",""),
        new AreaCode("35","福建",""),
        new AreaCode("36","江西",""),
        new AreaCode("37","山东",""),
        new AreaCode("41","河南",""),
        new AreaCode("42","湖北",""),
        new AreaCode("43","湖南",""),
        new AreaCode("44","广东",""),
        new AreaCode("45","广西",""),
        new AreaCode("46","海南",""),
        new AreaCode("50","重庆",""),
        new AreaCode("51","四川",""),
        new AreaCode("52","贵州",""),
        new AreaCode("53","云南",""),
        new AreaCode("54","西藏",""),
        new AreaCode("61","陕西",""),
        new AreaCode("62","甘肃",""),
        new AreaCode("63","青海",""),
        new AreaCode("64","宁夏",""),
        new AreaCode("65","新疆",""),
        new AreaCode("71","台湾",""),
        new AreaCode("81","香港",""),
        new AreaCode("82","澳门",""),
        new AreaCode("4403","深圳",""),        
        new AreaCode("3302","宁波",""),
        new AreaCode("3502","厦门",""),               
        new AreaCode("3702","青岛",""),
        new AreaCode("2102","大连","")
    };
        /// <summary>
        /// Mutable holder. Its setters change the shared static entries, so any change affects
        /// every later lookup.
        /// </summary>
        public class AreaCode
        {
            private String code;
            private String name;
            private String nameWithSpace;
            public AreaCode(String code, String name, String nameWithSpace)
            {
                this.code = code;
                this.name = name;
                this.nameWithSpace = nameWithSpace;
            }
            public String getCode()
            {
                return code;
            }
            public void setCode(string code)
            {
                this.code = code;
            }
            public String getName()
            {
                return name;
            }
            public void setName(string name)
            {
                this.name = name;
            }
            public String getNameWithSpace()
            {
                return nameWithSpace;
            }
            public void setNameWithSpace(string nameWithSpace)
            {
                this.nameWithSpace = nameWithSpace;
            }
        }
        /// <summary>
        /// For example, "4403" is in the table and gives 深圳, while "4401" is not, so "44" is tried
        /// and gives 广东. The code must be non-null. When the exact lookup fails, the code must have
        /// at least two characters, or Substring throws. If both lookups fail, null is returned.
        /// </summary>
        public static String getNameByCode(String code)
        {
            String name = getAreaName(code);
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }
            return getAreaName(code.Substring(0, 2));
        }

        /// <summary>
        /// Compares codes with string.Equals, which is ordinal and case-sensitive, and returns null
        /// when no entry matches.
        /// </summary>
        private static String getAreaName(String code)
        {
            foreach (AreaCode areaCode in codes)
            {
                if (areaCode.getCode().Equals(code))
                {
                    return areaCode.getName();
                }
            }
            return null;
        }


    }
}
