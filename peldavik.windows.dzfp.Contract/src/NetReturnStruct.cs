/*
 * Generic reply envelope that Json.NET serializes as code, msg and datas. Datas is typed object,
 * so its shape is decided by whoever fills it. When Json.NET deserializes into it, nested objects
 * arrive as the library's JSON token types rather than as model classes.
 */
using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Contract.Models
{
    public class NetReturnStruct
    {
        private string _code;
        [JsonProperty(PropertyName = "code")]
        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        private string _msg;
        [JsonProperty(PropertyName = "msg")]
        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }

        private object _datas;
        [JsonProperty(PropertyName = "datas")]
        public object Datas
        {
            get { return _datas; }
            set { _datas = value; }
        }
    }
}
