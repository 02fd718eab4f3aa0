// Stand-in for YYTC.TaxBase.OfflineInvAmount: totals of the invoices not yet uploaded.
namespace YYTC.TaxBase
{
    public class OfflineInvAmount
    {
        public double InvAmount;
        public double InvTotalAmount;
    }
}
