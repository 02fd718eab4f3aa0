/*
 * Bindable login form state: a user code, a password and two remember flags. Each setter stores
 * its value and then raises PropertyChanged with its property name. Nothing in this class persists
 * or clears the values; what is done with them, including when RememberPassword is set, is left to
 * the code that reads the object.
 */
using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Contract.Models
{
    public class UserInfo : System.ComponentModel.INotifyPropertyChanged
    {
        private string _usercode;

        public string Usercode
        {
            get { return _usercode; }
            set { _usercode = value; OnPropertyChanged("Usercode"); }
        }

        private bool _rememberusercode;

        public bool RememberUserCode
        {
            get { return _rememberusercode; }
            set { _rememberusercode = value; OnPropertyChanged("RememberUserCode"); }
        }

        private string _password;

        public string Password
        {
            get { return _password; }
            set { _password = value; OnPropertyChanged("Password"); }
        }

        private bool _rememberPassword;

        public bool RememberPassword
        {
            get { return _rememberPassword; }
            set { _rememberPassword = value; OnPropertyChanged("RememberPassword"); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
