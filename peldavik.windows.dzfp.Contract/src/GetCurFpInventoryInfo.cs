namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 发票盘点请求 (InvoiceInventory): who asks, for which taxpayer and device, over which days
    /// ("yyyy-MM-dd").
    /// </summary>
    public class GetCurFpInventoryInfo
    {
        public string pdr { get; set; }

        public string nsrsbh { get; set; }

        public string taxMechCode { get; set; }

        public string inventoryDateBegin { get; set; }

        public string inventoryDateEnd { get; set; }
    }
}
