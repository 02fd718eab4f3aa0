using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 消息上下文: what a message is (its type) and whom it concerns (company, taxpayer, device).
    /// </summary>
    public class Context
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        public string Corpid { get; set; }

        public string Nsrsbh { get; set; }

        public string EquipmentCode { get; set; }
    }
}
