using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// Body of switch-corp: the company to work for.
    /// </summary>
    public class SwitchcorpMsg
    {
        public SwitchcorpMsg(string corpId)
        {
            CorpId = corpId;
        }

        [JsonProperty("corpId")]
        public string CorpId { get; set; }
    }
}
