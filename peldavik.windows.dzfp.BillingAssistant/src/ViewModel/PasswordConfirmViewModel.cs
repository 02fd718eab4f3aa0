/*
 * Backs a dialog that checks the tax device password. The constructor prefills the password from
 * saved settings. The confirm command rejects an empty password, then validates it through the tax
 * card service. On success it stores the password in the app config, saves it to the config file,
 * sets this dialog's result to true and opens the login window modally.
 */
using GalaSoft.MvvmLight;
using System;

using peldavik.windows.dzfp.Common.Models;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using peldavik.windows.dzfp.BillingAssistant.Views;
using System.Windows;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Common.Helpers;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
   public class PasswordConfirmViewModel:ViewModelBase
    {
        private string _UserPassword;
        /// <summary>
        /// 密码
        /// </summary>
        public string UserPassword { get { return _UserPassword; } set { _UserPassword = value; RaisePropertyChanged("UserPassword"); } }

        private string _ErrorMsg;

        public string ErrorMsg { get { return _ErrorMsg; } set { _ErrorMsg = value; RaisePropertyChanged("ErrorMsg"); } }
        public PasswordConfirmViewModel()
        {
            // Prefilled from the stored tax password setting, so a previously saved password
            // appears without retyping.
            this.UserPassword = GetSettingFromFileHelper.GetTaxPWDSetting().TaxPWD;
        }
        public ICommand ConfirmCommand
        {
            get
            {
                return new RelayCommand<Object>((obj) =>
                {
                    // The command parameter should be the dialog window; it is used only after a
                    // successful check.
                    Window win = obj as Window;
                    // Checked here so an empty password never reaches the device call.
                    if (string.IsNullOrEmpty(this.UserPassword))
                    {
                        ErrorMsg = "密码不能为空";
                        return;
                    }
                    // On failure nothing is saved and the dialog stays open for another attempt.
                    if (CheckSkpkl(this.UserPassword))
                    {
                        // The in-memory setting is updated first, and that same object is then
                        // persisted under the device's setting id, so both hold the accepted
                        // password.
                        AppConfigHelper.GetInstance().TaxcardPwd.TaxPWD = this.UserPassword;
                        ConfigFileHelper.SaveConfig<TaxcardPWDSetting>(TaxDevice.AbstractTaxDevice.GetTaxDevice().TaxCardSettingId, AppConfigHelper.CardPasswordSetting, AppConfigHelper.GetInstance().TaxcardPwd);
                        LoginView login = new LoginView();
                        // Setting DialogResult closes this window when it was shown with
                        // ShowDialog; the login window is then shown modally.
                        win.DialogResult = true;
                        login.ShowDialog();
                    }

                });

            }
        }
        /// <summary>
        /// Returns true only for a Sussess result. Every other outcome returns false and usually sets
        /// ErrorMsg.
        /// </summary>
        public  bool CheckSkpkl(string skpkl)
        {
                // The device's message is shown only for Error_unknown; the other failure statuses
                // map to fixed texts.
                var result = Business.TaxCardService.ServiceDataContext.TaxDevice.CheckSKPKL(skpkl, out string msg);
                switch (result)
                {
                    case TaxDevice.CheckPassword.Error_unknown:
                        // An Error_unknown result with no message leaves the previous ErrorMsg on screen.
                        if (!string.IsNullOrEmpty(msg))
                        {
                            ErrorMsg = msg;
                        }
                        return false;
                    case TaxDevice.CheckPassword.Miss:
                    ErrorMsg = "请重新插拔税控设备";
                        return false;
                    case TaxDevice.CheckPassword.Sussess:
                        return true;
                    case TaxDevice.CheckPassword.Null:
                    ErrorMsg = "密码不能为空";
                    return false;
                    // Any status not listed above counts as a failure with a generic message.
                    default:
                        ErrorMsg = "未知错误";
                        return false;

                }

        }

    }
}
