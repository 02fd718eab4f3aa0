using System.Collections.Generic;

namespace peldavik.windows.dzfp.GatherEinvoice
{
    public static class GatherHXNormalInvoice
    {
        /// <summary>
        /// FPLX value to the invoice kind (fpzl) of the HX tax software's xxfp table, in the HX
        /// numbering AbstractTaxDevice.ConvertFplx uses.
        /// </summary>
        public static readonly Dictionary<int, string> HXInvoiceType = new Dictionary<int, string>
        {
            { 1, "51" },
            { 2, "52" },
            { 3, "2" },
            { 4, "0" },
            { 5, "12" },
            { 12, "41" },
        };
    }
}
