using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// enabled is carried as a string. taxMech maps to a single item, not a list.
    /// </summary>
    public class RemainLimitWarnInfo
    {
        [JsonProperty(PropertyName = "enabled")]
        public string enabled { get; set; }

        [JsonProperty(PropertyName = "taxMech")]
        public RemainLimitWarnInfoItem taxmechItemes { get; set; }
    }

    public class RemainLimitWarnInfoItem
    {
        [JsonProperty(PropertyName = "nsrsbh")]
        public string nsrsbh { get; set; }
        [JsonProperty(PropertyName = "taxMechCode")]
        public string taxMechCode { get; set; }
        [JsonProperty(PropertyName = "invoiceType")]
        public int invoiceType { get; set; }
        [JsonProperty(PropertyName = "remainLimit")]
        public int remainLimit { get; set; }

        /// <summary>
        /// This table differs from Taxmech.getTypeName: codes 5 and 15 give "未知" here, and 12 has a
        /// different name. Any unlisted code gives "未知".
        /// </summary>
        public static string getTypeName(int invoicetype)
        {
            switch (invoicetype)
            {
                case 1: return "增值税电子普通发票";
                case 2: return "增值税电子专用发票";
                case 3: return "增值税普通发票";
                case 4: return "增值税专用发票";
                case 8: return "增值税电子普通发票(成品油)";
                case 9: return "增值税卷式发票(成品油)";
                case 10: return "增值税普通发票(成品油)";
                case 11: return "增值税专用发票(成品油)";
                case 12: return "增值税普通发票(卷票)";
                default: return "未知";
            }
        }
    }
}
