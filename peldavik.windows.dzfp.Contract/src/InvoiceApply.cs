namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 开票申请 from the platform, kept in the local store: the request serial, paper or electronic,
    /// the invoice type and the request itself.
    /// </summary>
    public class InvoiceApply
    {
        public string Fpqqlsh { get; set; }

        public string Fpjz { get; set; }

        public string Fplx { get; set; }

        public string Data { get; set; }

        public string Ts { get; set; }
    }
}
