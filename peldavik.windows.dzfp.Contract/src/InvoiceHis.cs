namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 开票历史: an invoice the tax software issued, kept in the local store.
    /// </summary>
    public class InvoiceHis
    {
        public string Fpqqlsh { get; set; }

        public string Fpdm { get; set; }

        public string Fphm { get; set; }

        public string Kprq { get; set; }

        public string Data { get; set; }

        public string Fpjz { get; set; }

        public string Fplx { get; set; }

        public string Status { get; set; }

        public string Ts { get; set; }
    }
}
