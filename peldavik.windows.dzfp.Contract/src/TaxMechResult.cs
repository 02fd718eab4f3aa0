/*
 * Json.NET model for a result record, with each property bound to an uppercase JSON key such as
 * FPQQLSH or FP_DM. Every value, dates and codes included, is a string, so nothing is parsed
 * during deserialization. Comparing Returncode against the success value noted on it is left to
 * the caller.
 */
using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Contract.Models
{
    public class TaxMechResult
    {
        /// <summary>
        /// The attribute fixes the JSON key, so renaming the C# property does not change the wire
        /// format. Json.NET matches keys case-insensitively on read by default.
        /// </summary>
        [JsonProperty(PropertyName = "FPQQLSH")]
        public string Fpqqlsh { get; set; }

        [JsonProperty(PropertyName = "JQBH")]
        public string Jqbh { get; set; }

        /// <summary>
        /// 发票代码
        /// </summary>
        [JsonProperty(PropertyName = "FP_DM")]
        public string FpDm { get; set; }

        /// <summary>
        /// 发票号码
        /// </summary>
        [JsonProperty(PropertyName = "FP_HM")]
        public string FpHm { get; set; }

        /// <summary>
        /// 开票日期
        /// </summary>
        [JsonProperty(PropertyName = "KPRQ")]
        public string Kprq { get; set; }

        /// <summary>
        /// 发票密码
        /// </summary>
        [JsonProperty(PropertyName = "FP_MW")]
        public string FpMw { get; set; }

        /// <summary>
        /// 校验码
        /// </summary>
        [JsonProperty(PropertyName = "JYM")]
        public string Jym { get; set; }

        /// <summary>
        /// 二维码
        /// </summary>
        [JsonProperty(PropertyName = "EWM")]
        public string Ewm { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty(PropertyName = "BZ")]
        public string Bz { get; set; }


        /// <summary>
        /// 成功失败标识，返回00000000为成功
        /// </summary>
        [JsonProperty(PropertyName = "RETURNCODE")]
        public string Returncode { get; set; }

        /// <summary>
        /// 返回信息
        /// </summary>
        [JsonProperty(PropertyName = "RETURNMSG")]
        public string Returnmsg { get; set; }
    }
}
