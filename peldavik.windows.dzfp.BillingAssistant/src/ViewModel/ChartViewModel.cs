using GalaSoft.MvvmLight;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    /// <summary>
    /// The chart page's view model; the card view models only hold it.
    /// </summary>
    public class ChartViewModel : ViewModelBase
    {
    }
}
