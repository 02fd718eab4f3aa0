/*
 * Exposes the published program version to the USB check view as a bindable string, read once when
 * the view model is built.
 */
using System.IO.Ports;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Hxzt;
using peldavik.windows.dzfp.Common.Tools.CodePageConverter;
using peldavik.windows.dzfp.Common.Helpers;


namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    public class CheckUsbViewMoel : ViewModelBase
    {
        string _Version;
        public string Version
        {
            get { return _Version; }
            set
            {
                _Version = value;
                // Raises change notification so a bound view refreshes when Version is set.
                this.RaisePropertyChanged("Version");
            }
        }
        public CheckUsbViewMoel()
        {
            Version = ProgramHelper.GetPublishedVersion().ToString();
        }
    }
}
