/*
 * Decides the first window shown from the detected tax device type. A UKey device goes to a modal
 * USB check view. Any other type registers the base device; HX and BW devices must also have a
 * saved tax password that the device accepts, else a modal password confirm view opens. Only when
 * these checks pass does the login view open. Before the next window opens, the calling window is
 * closed by setting its DialogResult.
 */
using System.Windows;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.BillingAssistant.Views;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    public static class InitWindowHelper
    {

       
        public static void InitWindow(Window thiswindow)
        {
            // The saved password is read for every non-UKey type but checked only for HX and BW,
            // so other types go straight to login.
            DeviceType deviceType = DeviceHelper.GetDeviceType();
            if (deviceType!= DeviceType.UKey)
            {
                ViewModelLocator.InitlizeBaseDevice();
                // Stored statically so later code can see which device was detected.
                ViewModelLocator.deviceType = deviceType;
                TaxcardPWDSetting settingFromFileHelper = GetSettingFromFileHelper.GetTaxPWDSetting();
                if (ViewModelLocator.deviceType == DeviceType.HX  || ViewModelLocator.deviceType == DeviceType.BW)
                {
                    // With no saved password the device is not queried at all.
                    if (string.IsNullOrEmpty(settingFromFileHelper.TaxPWD))
                    {
                        PasswordConfirmView confirmview = new PasswordConfirmView();
                        CloseOldWindowsIfExist(thiswindow, true);
                        confirmview.ShowDialog();
                        return;
                    }
                    string password;
                    // Verifies the saved password against the device; any result other than
                    // Sussess asks the user again.
                    CheckPassword checkPassword = AbstractTaxDevice.GetTaxDevice().CheckSKPKL(settingFromFileHelper.TaxPWD, out password);
                    if (checkPassword != CheckPassword.Sussess)
                    {
                        PasswordConfirmView confirmview = new PasswordConfirmView();
                        // As in the empty-password case, the old window is closed before the modal
                        // confirm dialog opens.
                        CloseOldWindowsIfExist(thiswindow, true);
                        confirmview.ShowDialog();
                        return;
                    }
                }
                LoginView loginView = new LoginView();
                CloseOldWindowsIfExist(thiswindow, true);
                // Show, not ShowDialog: the login window opens without blocking, unlike the two
                // dialog branches.
                loginView.Show();
            }
            else
            {
                    var checkUsbView = new CheckUsbView();
                    CloseOldWindowsIfExist(thiswindow, true);
                    checkUsbView.ShowDialog();
                
            }
        }

        /// <summary>
        /// In WPF, setting DialogResult closes the window and is allowed only for a window opened
        /// with ShowDialog, so a non-null window passed here must have been shown modally; null is
        /// ignored.
        /// </summary>
        private static void CloseOldWindowsIfExist(Window window, bool result)
        {
            if (window != null)
            {
                window.DialogResult = result;
            }
        }
    }
}
