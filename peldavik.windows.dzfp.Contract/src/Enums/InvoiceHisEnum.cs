namespace peldavik.windows.dzfp.Contract.Enums
{
    /// <summary>
    /// Which result listener an invoice history entry came from (InvoiceHis.Status).
    /// </summary>
    public enum InvoiceHisEnum
    {
        EInvoice,
        PaperInvoice
    }
}
