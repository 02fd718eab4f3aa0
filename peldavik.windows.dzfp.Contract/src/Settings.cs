/*
 * Application settings model for data binding. Every property except IsUrlUnified stores its value
 * and then raises PropertyChanged, so bound views see the change. Fields start at their type
 * default, except UpOfdUrl and IsWriteHXDB, which start true. Default() builds an instance with an
 * empty IpAddress and Port and a fixed UpdateUrl. NeedSave returns true unconditionally, so a
 * caller that consults it saves every time.
 */
namespace peldavik.windows.dzfp.Contract.Models
{
    public class Settings : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for StartUpOnAppSystemStart; the property itself is declared further down.
        /// </summary>
        private bool _startUpOnAppSystemStart;

        private bool _ApplyTaxIncluded;
        public bool ApplyTaxIncluded
        {
            get
            {
                return _ApplyTaxIncluded; 
            }
            set
            {
                _ApplyTaxIncluded = value;
                OnPropertyChanged("ApplyTaxIncluded");
            }
        }

        private string _ipAddress;
        /// <summary>
        /// IpAddress and Port are both unvalidated strings. Default() sets them to empty strings
        /// rather than null, so code reading a default instance gets empty text.
        /// </summary>
        public string IpAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                _ipAddress = value;
                OnPropertyChanged("IpAddress");
            }
        }

        private string _port;
        public string Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }

        private string _updateUrl;
        public string UpdateUrl
        {
            get
            {
                return _updateUrl;
            }
            set
            {
                _updateUrl = value;
                OnPropertyChanged("UpdateUrl");
            }
        }

        public bool StartUpOnAppSystemStart
        {
            get
            {
                return _startUpOnAppSystemStart;
            }
            set
            {
                _startUpOnAppSystemStart = value;
                OnPropertyChanged("StartUpOnAppSystemStart");
            }
        }

        private bool _startServiceOnLogin;
        public bool StartServiceOnLogin
        {
            get
            {
                return _startServiceOnLogin;
            }
            set
            {
                _startServiceOnLogin = value;
                OnPropertyChanged("StartServiceOnLogin");
            }
        }

        private bool _loginOnAppStart;
        public bool LoginOnAppStart
        {
            get
            {
                return _loginOnAppStart;
            }
            set
            {
                _loginOnAppStart = value;
                OnPropertyChanged("LoginOnAppStart");
            }
        }


        /// <summary>
        /// 上送版式文件URL。true：填写，false：不填写
        /// </summary>
        private bool _upOfdUrl = true;
        public bool UpOfdUrl
        {
            get
            {
                return _upOfdUrl;
            }
            set
            {
                _upOfdUrl = value;
                OnPropertyChanged("UpOfdUrl");
            }
        }

        /// <summary>
        /// 是否统一图片文件URL。0：不统一，1：统一填写
        /// </summary>
        public string IsUrlUnified { get; set; }


        private bool _isCustomized;
        public bool IsCustomized {
            get 
            {
                return _isCustomized; 
            } 
            set 
            {
                _isCustomized = value;
                OnPropertyChanged("IsCustomized");
            } 
        }

        private string _backupAddress;
        public string BackupAddress
        {
            get
            {
                return _backupAddress;
            }
            set
            {
                _backupAddress = value;
                OnPropertyChanged("BackupAddress");
            }
        }





        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so a subclass can intercept notifications. The ?. call does nothing when there
        /// are no subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 写入数据库
        /// </summary>
        private bool _isWriteHXDB = true;
        public bool IsWriteHXDB
        {
            get
            {
                return _isWriteHXDB;
            }
            set
            {
                _isWriteHXDB = value;
                OnPropertyChanged("IsWriteHXDB");
            }
        }

        /// <summary>
        /// Returns true regardless of state; it does not track whether any property has changed.
        /// </summary>
        public bool NeedSave()
        {
            return true;
        }

        /// <summary>
        /// The object initializer runs through the setters, so each listed property raises
        /// PropertyChanged, but no handler can be attached yet. Properties not listed keep their
        /// field defaults: UpOfdUrl and IsWriteHXDB are true, the other booleans are false, and
        /// IsUrlUnified and BackupAddress are null.
        /// </summary>
        public static Settings Default()
        {
            return new Settings() { IpAddress = string.Empty, Port = string.Empty, UpdateUrl = "http://download.vendor.example:9082/Releases/cpy/" };
        }
    }
}
