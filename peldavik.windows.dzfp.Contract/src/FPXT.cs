/*
 * Nested data shapes for a response. FPXT wraps an OutPut that holds CODE, MESS and a list of
 * RedInvReqBill records, and each record carries its own list of GoodsMx line items. Every scalar
 * field is a string, including amounts, rates, counts and dates, so any number parsing happens
 * wherever these objects are read. The separate DATA class pairs ALLCOUNT with a RedInvReqBill
 * list, but OutPut does not reference it.
 */
using System.Collections.Generic;

namespace peldavik.windows.dzfp.Contract.Models
{
    public class FPXT
    {
        public OutPut OUTPUT { get; set; }
    }

    public class OutPut
    {
        public string CODE { get; set; }
        public string MESS { get; set; }

        /// <summary>
        /// Typed as List&lt;RedInvReqBill&gt;, so inside OutPut the name DATA means this property
        /// and not the DATA class declared below.
        /// </summary>
        public List<RedInvReqBill> DATA { get; set; }
    }

    public class DATA
    {
        public string ALLCOUNT { get; set; }

        public List<RedInvReqBill> RedInvReqBill { get; set; }
    }

    public class RedInvReqBill
    {
        public string ReqBillNo { get; set; }
        public string ResBillNo { get; set; }
        public string StatusDM { get; set; }
        public string StatusMC { get; set; }
        public string BillType { get; set; }
        public string TypeCode { get; set; }
        public string InvNo { get; set; }
        public string Szlb { get; set; }
        public string IsMutiRate { get; set; }
        public string Date { get; set; }
        public string BuyerName { get; set; }
        public string BuyTaxCode { get; set; }
        public string SellerName { get; set; }
        public string SellTaxCode { get; set; }
        public string Amount { get; set; }
        public string TaxRate { get; set; }
        public string Tax { get; set; }
        public string ReqMemo { get; set; }
        public string SPBMBBH { get; set; }
        public string SLBZ { get; set; }
        public string YDDK { get; set; }
        public string DKBDBS { get; set; }
        

        /// <summary>
        /// There is no initializer, so a freshly constructed bill holds null here until it is
        /// assigned.
        /// </summary>
        public List<GoodsMx> RedInvReqBillMx { get; set; }
    }

    public class GoodsMx
    {
        public string GoodsName { get; set; }
        public string GoodsUnit { get; set; }
        public string GoodsPrice { get; set; }
        public string GoodsTaxRate { get; set; }
        public string GoodsGgxh { get; set; }
        public string GoodsNum { get; set; }
        public string GoodsJE { get; set; }
        public string GoodsSE { get; set; }
        public string HS_BZ { get; set; }
        public string SPBM { get; set; }
        public string QYSPBM { get; set; }
        public string SYYHZCBZ { get; set; }
        public string YHZC { get; set; }
        public string LSLBZ { get; set; }


    }
}
