using System.Collections.Generic;

namespace peldavik.windows.dzfp.GatherEinvoice
{
    public static class GatherNormalBW
    {
        /// <summary>
        /// FPLX value to the invoice kind (fpzl_dm) of the BW tax software's zzs_fpkj table.
        /// </summary>
        public static readonly Dictionary<int, string> BWinvoiceType = new Dictionary<int, string>
        {
            { 1, "026" },
            { 2, "028" },
            { 3, "007" },
            { 4, "004" },
            { 5, "005" },
            { 12, "025" },
        };
    }
}
