/*
 * Pairs a Status string with a Msg string; both are null on a new instance.
 */
namespace peldavik.windows.dzfp.Contract.Models.PrintModel
{

    public class PrinterStatus
    {

        public string Status { get; set; }

        public string Msg { get; set; }
    }
}
