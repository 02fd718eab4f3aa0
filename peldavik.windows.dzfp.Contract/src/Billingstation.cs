using Newtonsoft.Json;
using System.Collections.Generic;

namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// A billing station of the company, as the platform sends it under "billingstation", with the
    /// tax devices (taxmech) that belong to it.
    /// </summary>
    public class Billingstation
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "stationcode")]
        public string Stationcode { get; set; }

        [JsonProperty(PropertyName = "nsrsbh")]
        public string Nsrsbh { get; set; }

        [JsonProperty(PropertyName = "isinvoice")]
        public string IsInvoice { get; set; }

        [JsonProperty(PropertyName = "isvatcheck")]
        public string IsVatCheck { get; set; }

        [JsonProperty(PropertyName = "taxmech")]
        public List<Taxmech> Taxmeches { get; set; } = new List<Taxmech>();

        [JsonIgnore]
        public bool IsVirtulBillstation { get; set; }
    }
}
