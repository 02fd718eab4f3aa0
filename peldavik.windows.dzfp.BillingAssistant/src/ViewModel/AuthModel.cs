using GalaSoft.MvvmLight;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    /// <summary>
    /// The taxpayer's authentication with the tax bureau, as the authentication page shows it.
    /// </summary>
    public class AuthModel : ObservableObject
    {
        private string _Nsrsbh;
        private string _TaxName;
        private string _TaxAddress;
        private string _ConnectState;
        private bool _IsLoading;

        public string Nsrsbh { get => _Nsrsbh; set => Set(ref _Nsrsbh, value); }

        public string TaxName { get => _TaxName; set => Set(ref _TaxName, value); }

        public string TaxAddress { get => _TaxAddress; set => Set(ref _TaxAddress, value); }

        public string ConnectState { get => _ConnectState; set => Set(ref _ConnectState, value); }

        public bool IsLoading { get => _IsLoading; set => Set(ref _IsLoading, value); }
    }
}
