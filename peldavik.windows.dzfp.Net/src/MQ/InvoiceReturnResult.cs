/*
 * JSON shape of an invoice return result: code, content, invoice type and message, each under a
 * lowercase key.
 */
using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Net.MQ
{
    public class InvoiceReturnResult
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("invoiceType")]
        public string InvoiceType { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }
    }
}
