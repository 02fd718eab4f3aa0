using GalaSoft.MvvmLight;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    /// <summary>
    /// The batch print dialog: the paper invoice request whose list is being printed.
    /// </summary>
    public class BatchPrintViewModel : ViewModelBase
    {
        private InvoiceApply _Apply;

        public InvoiceApply Apply { get => _Apply; set => Set(ref _Apply, value); }

        public void PrintPaperList(InvoiceApply apply)
        {
            Apply = apply;
        }
    }
}
