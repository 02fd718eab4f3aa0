using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Net.IM.MessageData
{
    /// <summary>
    /// Envelope of an auth message: a type tag plus a payload.
    /// </summary>
    public class VatAuthData<MessageType>
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("data")]
        public MessageType Data { get; set; }
    }

    public class VatAuthRequest : VatAuthData<string>
    {
    }

    public class GetTokenResponse
    {
        [JsonProperty("type")]
        public string Type { get; set; }


        [JsonProperty("data")]
        public string Data { get; set; }


        [JsonProperty("errmsg")]
        public string ErrorMsg { get; set; }
    }
    
    public class VatAuthResponse
    {
        [JsonProperty("type")]
        public string Type { get; set; }


        [JsonProperty("data")]
        public string Data { get; set; }


        [JsonProperty("errmsg")]
        public string ErrorMsg { get; set; }
    }
}
