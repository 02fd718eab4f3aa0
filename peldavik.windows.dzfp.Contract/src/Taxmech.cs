/*
 * Bindable model of one Taxmech entry. JsonProperty on the private fields lets Json.NET read and
 * write them under the keys invoicetype, mechcode, nsrsbh and authentication. The public setters
 * raise PropertyChanged when code edits a value. DisplayName combines the label from getTypeName
 * with Mechcode in parentheses.
 */
using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Contract.Models
{
    public class Taxmech : System.ComponentModel.INotifyPropertyChanged
    {

        [JsonProperty(PropertyName = "invoicetype")]
        private int _invoicetype;
        [JsonProperty(PropertyName = "mechcode")]
        private string _mechcode;
        [JsonProperty(PropertyName = "nsrsbh")]
        private string _nsrsbh;
        [JsonProperty(PropertyName = "authentication")]
        private string _authentication;


        public string Mechcode
        {
            get
            {
                return _mechcode;
            }
            set
            {
                _mechcode = value;
                OnPropertyChanged("Mechcode");
            }
        }

        public int Invoicetype
        {
            get
            {
                return _invoicetype;
            }
            set
            {
                _invoicetype = value;
                OnPropertyChanged("Invoicetype");
            }
        }

        /// <summary>
        /// Computed on every get and never notified itself. Only the Mechcode and Invoicetype
        /// setters raise events, each under its own name. Example: Invoicetype 5 with Mechcode "A1"
        /// gives the case-5 label followed by "(A1)", a null Mechcode gives empty parentheses, and
        /// Invoicetype 7 gives the default label.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return getTypeName(Invoicetype) + "(" + this.Mechcode + ")";
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Internal, so it can be called only within this assembly. Codes 1 to 5, 8 to 12 and 15
        /// have labels, and every other value falls to the default. For example, getTypeName(15)
        /// returns the case-15 label and getTypeName(13) returns the default.
        /// RemainLimitWarnInfoItem.getTypeName lacks 5 and 15 and labels 12 differently, so the two
        /// methods are not interchangeable.
        /// </summary>
        internal static string getTypeName(int invoicetype)
        {
            switch (invoicetype)
            {
                case 1: return "增值税电子普通发票";
                case 2: return "增值税电子专用发票";
                case 3: return "增值税普通发票";
                case 4: return "增值税专用发票";
                case 5: return "机动车销售统一发票";
                case 8: return "增值税电子普通发票(成品油)";
                case 9: return "增值税卷式发票(成品油)";
                case 10: return "增值税普通发票(成品油)";
                case 11: return "增值税专用发票(成品油)";
                case 12: return "增值税卷式发票";
                case 15: return "二手车销售统一发票";
                default: return "未知";
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public string Nsrsbh
        {
            get
            {
                return _nsrsbh;
            }
            set
            {
                _nsrsbh = value;
                OnPropertyChanged("Nsrsbh");
            }
        }

        public string Authentication
        {
            get
            {
                return _authentication;
            }
            set
            {
                _authentication = value;
                OnPropertyChanged("Authentication");
            }
        }
    }
}
