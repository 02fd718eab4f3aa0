/*
 * Two small string models: VatCheck holds taxNo, taxStatus and vatMethod, and TaxAddress pairs an
 * Address with a Port kept as text.
 */
using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Contract.Models
{
    public class VatCheck
    {
        public string taxNo { get; set; }
        public string taxStatus { get; set; }
        public string vatMethod { get; set; }
    }

    public class TaxAddress
    {
        public string Address { get; set; }


        public string Port { get; set; }
    }
}
