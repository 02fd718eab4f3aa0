namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 采集的电子发票 sent to the platform.
    /// </summary>
    public class GatherEinvoiceData
    {
        public string fpdm { get; set; }

        public string fphm { get; set; }

        public string kprq { get; set; }
    }
}
