using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Net.IM.MessageData
{
    /// <summary>
    /// 签名请求报文
    /// </summary>
    public class SignRequestData
    {
        /// <summary>
        /// 签章方式
        /// </summary>
        [JsonProperty("dwFlag")]
        public string dwFlag { get; set; }

        /// <summary>
        /// 算法
        /// </summary>
        [JsonProperty("signAlgId")]
        public string signAlgId { get; set; }

        /// <summary>
        /// 待签名数据
        /// </summary>
        [JsonProperty("data")]
        public string dataToBeSigned { get; set; } = string.Empty;
    }

   
}
