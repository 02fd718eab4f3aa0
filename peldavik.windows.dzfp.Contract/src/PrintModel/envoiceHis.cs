/*
 * Pair of fpDm and fpHm strings, used as the elements of PrintResult.list.
 */
namespace peldavik.windows.dzfp.Contract.Models.PrintModel
{
    public class EnvoiceHis
    {
        public string fpDm { get; set; }

        public string fpHm { get; set; }
    }
}
