using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace peldavik.windows.dzfp.Net.IM.MessageData
{
    public class HTTPTextResponse : HTTPResponseData<string> { }


    /// <summary>
    /// statusCode defaults to 404 until a handler sets it.
    /// </summary>
    public class HTTPResponseData<ResponseBody>
    {
        [JsonProperty("statusCode")]
        public int statusCode { get; set; } = 404;

        [JsonProperty("statusDescription")]
        public string statusDescription { get; set; }

        [JsonProperty("response")]
        public ResponseBody response { get; set; }


        /// <summary>
        /// Read-only, so Json.NET fills the existing object and never replaces it.
        /// </summary>
        [JsonProperty("headers")]
        public JObject Headers { get; } = new JObject();

    }
    public class FormRequest : HTTPRequestData<string>
    {

    }
    public class ResponseContainer<ResponseBody>
    {
        [JsonProperty("headers")]
        public JObject Headers { get; set; } = new JObject();

        [JsonProperty("body")]
        public ResponseBody Body { get; set; }
    }

}
