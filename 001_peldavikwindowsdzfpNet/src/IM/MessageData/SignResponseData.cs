using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Net.IM.MessageData
{

    /// <summary>
    /// 对待签名数据进行签名的响应数据
    /// </summary>
    public class SignResponseData
    {
        /// <summary>
        /// Result of signing with the tax device; signedResult holds the signature when ErrCode
        /// reports success.
        /// </summary>
        [JsonProperty("errCode")]
        public int ErrCode { get; set; }

        [JsonProperty("errMsg")]
        public string ErrMsg { get; set; }

        [JsonProperty("signedResult")]
        public string signedResult { get; set; }
    }
}
