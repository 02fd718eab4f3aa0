namespace peldavik.windows.dzfp.Business
{
    /// <summary>
    /// The last paper invoice sent to the tax software: its request serial and kind (FPLX value),
    /// and whether its result came back.
    /// </summary>
    public class InvoiceStatus
    {
        public string Fpqqlsh { get; set; }

        public string Fplx { get; set; }

        public bool IsInoiceOpened { get; set; }
    }
}
