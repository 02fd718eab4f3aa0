namespace peldavik.windows.dzfp.Business.Parser
{
    /// <summary>
    /// The tax software's result of an issued paper invoice, with the elements of the e-invoice's.
    /// </summary>
    public class PaperResultParser : EinvoiceResultParser
    {
    }
}
