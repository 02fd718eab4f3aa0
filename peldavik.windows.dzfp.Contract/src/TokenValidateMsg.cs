using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// Body of token-validate.
    /// </summary>
    public class TokenValidateMsg
    {
        public TokenValidateMsg(string token)
        {
            Token = token;
        }

        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
