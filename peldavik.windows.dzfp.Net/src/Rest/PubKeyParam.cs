/*
 * Carries a public key as two Base64 strings, an exponent and a modulus, which Json.NET reads
 * through the JsonProperty attributes on the private fields; the public properties only pass the
 * values through.
 */
using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Net.Rest
{
    public class PubKeyParam
    {
        [JsonProperty("exponent")]
        /// <summary>
        /// 公钥指数（Base64编码）
        /// </summary>
        private string _exponent;
        public string Modules
        {
            get { return this._modules; }
            set { this._modules = value; }
        }

        /// <summary>
        /// 公模数（Base64编码）
        /// </summary>
        [JsonProperty("modules")]
        private string _modules;
        public string Exponent
        {
            get { return this._exponent; }
            set { this._exponent = value; }
        }
    }
}
