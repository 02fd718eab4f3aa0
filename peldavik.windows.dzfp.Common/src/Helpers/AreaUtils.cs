/*
 * Maps Chinese tax identifiers to a region name or a region code. Tax authority codes are matched
 * against the codes in Taxmap, first by a five-character prefix and then by a three-character one.
 * Taxpayer numbers are checked against SPECIAL_NSRSBH, then a fixed prefix, then a four-character
 * lookup in AreaCodeEnum that depends on the number's length. For non-empty input, each path that
 * finds nothing falls back to the 北京 entry or its code "11".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace peldavik.windows.dzfp.Common.Helpers
{
    public class AreaUtils
    {
        /// <summary>
        /// Holds exact taxpayer numbers whose region cannot be derived from their digits. It is
        /// filled once by the static constructor and checked before any digit-based lookup.
        /// </summary>
        private static Dictionary<string, string> SPECIAL_NSRSBH = new Dictionary<string, string>();
        /// <summary>
        /// Maps region names to tax authority code prefixes. Each five-character value extends a
        /// three-character one (12102 extends 121), which is why the five-character match is tried
        /// first.
        /// </summary>
        private static Dictionary<string, string> Taxmap = new Dictionary<string, string>()
        {
            {"北京","111"},
            {"天津","112"},
            {"河北","113"},
            {"山西","114"},
            {"内蒙古","115"},
            {"辽宁","121"},
            {"大连","12102"},
            {"吉林","122"},
            {"黑龙江","123"},
            {"上海","131"},
            {"西藏","154"},
            {"陕西","161"},
            {"甘肃","162"},
            {"青海","163"},
            {"宁夏","164"},
            {"新疆","165"},
            {"河南","141"},
            {"湖北","142"},
            {"湖南","143"},
            {"广东","144"},
            {"深圳","14403"},
            {"广西","145"},
            {"海南","146"},
            {"重庆","150"},
            {"四川","151"},
            {"贵州","152"},
            {"云南","153"},
            {"江苏","132"},
            {"浙江","133"},
            {"宁波","13302"},
            {"安徽","134"},
            {"福建","135"},
            {"厦门","13502"},
            {"江西","136"},
            {"山东","137"},
            {"青岛","13702"}
        };
        /// <summary>
        /// Runs before the first use of any static method, so the special numbers are present for
        /// both Nsrsbh lookups.
        /// </summary>
        static AreaUtils()
        {
            SPECIAL_NSRSBH.Add("12100000400012502M", "北京");
            SPECIAL_NSRSBH.Add("511000005000016164", "北京");
        }

        public static string GetAreaNameBySWJGDM(string swjgdm)
        {
            // Taxmap 中的KEY为地区，VALUE为其code 的对应数据。
            // 先用前5位进行一次匹配，匹配不到再用前3位进行匹配

            if (string.IsNullOrEmpty(swjgdm) || swjgdm.Length < 6)
                return null;
            // Example: 1440301 gives the prefix 14403, which matches 深圳. 1440101 gives 14401,
            // which has no match, so the three-character pass finds 144 and returns 广东.
            var prefix = swjgdm.Substring(0, 5);
            var match =
                   Taxmap.Where(x => x.Value == prefix)
                       .FirstOrDefault();
            // When nothing matches, FirstOrDefault yields a default pair whose Key is null, so an
            // empty key means not found.
            if (!string.IsNullOrEmpty(match.Key))
            {
                return match.Key;
            }
            prefix = swjgdm.Substring(0, 3);
            match =
                   Taxmap.Where(x => x.Value == prefix)
                       .FirstOrDefault();
            if (!string.IsNullOrEmpty(match.Key))
            {
                return match.Key;
            }
            // Reached when neither prefix matches, unlike the null returned for null or short
            // input.
            return "北京";
        }


        /// <summary>
        ///   北京、天津、河北、山西、内蒙古、辽宁、大连、吉林、黑龙江、上海、江苏、浙江、宁波、福建、厦门、安徽、
        ///    江西、山东、青岛、河南、湖北、湖南、广东、深圳、广西、海南、重庆、四川、贵州、云南、西藏、陕西、甘肃、青海、宁夏、新疆
        /// </summary>
        /// <param name="nsrsbh"></param>
        /// <returns></returns>
        public static string getAreaNameByNsrsbh(string nsrsbh)
        {
            if (string.IsNullOrEmpty(nsrsbh))
            {
                return "北京";
            }
            var len = nsrsbh.Length;
            var areaName = "";
            //特殊税号的企业找不到对应的地区，放在这个暂存区直接对应。
            if (SPECIAL_NSRSBH.ContainsKey(nsrsbh))
            {
                return SPECIAL_NSRSBH[nsrsbh];
            }
            else if (nsrsbh.StartsWith("12100000"))
            {
                return "北京";
            }
            else
            {
                // Only lengths 15, 18 and 20 are looked up. Any other length leaves areaName
                // empty, so it ends at the 北京 fallback.
                if (len == 15)
                {
                    //15位默认按照前4位处理
                    areaName = AreaCodeEnum.getNameByCode(nsrsbh.Substring(0, 4));
                }
                else if (len == 18)
                {
                    //18位先取第3位起的4位，找不到再取前4位
                    areaName = AreaCodeEnum.getNameByCode(nsrsbh.Substring(2, 4));
                    // Example: for an 18-character number starting 914403, Substring(2,4) is 4403.
                    // If AreaCodeEnum has no name for it, the first four characters 9144 are
                    // tried.
                    if (string.IsNullOrEmpty(areaName))
                    {
                        areaName = AreaCodeEnum.getNameByCode(nsrsbh.Substring(0, 4));
                    }
                }
                else if (len == 20)
                {
                    //20位默认按照前4位处理
                    areaName = AreaCodeEnum.getNameByCode(nsrsbh.Substring(0, 4));
                }
                if (string.IsNullOrEmpty(areaName))
                {
                    areaName = "北京";
                }
            }
            return areaName;
        }
        /// <summary>
        /// Takes the same steps as getAreaNameByNsrsbh but returns the four-character code it
        /// settled on. It returns 11 for empty, special, 12100000-prefixed or unresolved numbers.
        /// </summary>
        public static string getAreaCodeByNsrsbh(string nsrsbh)
        {
            if (string.IsNullOrEmpty(nsrsbh))
            {
                return "11";
            }
            var len = nsrsbh.Length;
            var areaCode = "";
            //特殊税号的企业找不到对应的地区，放在这个暂存区直接对应。
            if (SPECIAL_NSRSBH.ContainsKey(nsrsbh))
            {
                return "11";
            }
            else if (nsrsbh.StartsWith("12100000"))
            {
                return "11";
            }
            else
            {
                if (len == 15)
                {
                    //15位默认按照前4位处理
                    areaCode = nsrsbh.Substring(0, 4);
                    AreaCodeEnum.getNameByCode(areaCode);
                }
                else if (len == 18)
                {
                    //18位先取第3位起的4位，找不到再取前4位
                    areaCode = nsrsbh.Substring(2, 4);
                    if (string.IsNullOrEmpty(AreaCodeEnum.getNameByCode(areaCode)))
                    {
                        areaCode = nsrsbh.Substring(0, 4);
                        AreaCodeEnum.getNameByCode(areaCode);
                    }
                }
                else if (len == 20)
                {
                    //20位默认按照前4位处理
                    areaCode = nsrsbh.Substring(0, 4);
                    AreaCodeEnum.getNameByCode(areaCode);
                }
                // This final lookup decides the result: a code is returned only when AreaCodeEnum
                // gives a name for it. Other lengths, with areaCode still empty, also yield 11.
                if (string.IsNullOrEmpty(areaCode) || string.IsNullOrEmpty(AreaCodeEnum.getNameByCode(areaCode)))
                {
                    return "11";
                }
            }
            return areaCode;
        }
    }
}
