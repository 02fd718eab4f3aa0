/*
 * Generic JSON envelope pairing a Context with a payload of any type under the context and data
 * keys.
 */
using Newtonsoft.Json;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.Net.MQ
{
    public class MqMessage<T>
    {
        [JsonProperty("context")]
        public Context Context { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
