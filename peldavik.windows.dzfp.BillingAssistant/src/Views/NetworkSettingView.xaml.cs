/*
 * Lets the user view and edit network and startup settings inside a dialog host. The constructor
 * copies the saved settings into the "Settings" resource the XAML binds to. SaveConfirm trims the
 * address and port, writes the bound settings back through AppConfigHelper, updates the per-user
 * Run registry entry, then closes the dialog. OnConfirm and OnCancel close the dialog without
 * writing anything.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using com.peldavik.fp.BreakLib.Client;
using Hxzt;
using Microsoft.Win32;
using NLog;
using peldavik.windows.dzfp.Asset;
using peldavik.windows.dzfp.BillingAssistant.Infrastructure.Logs;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.BillingAssistant.Views
{
    /// <summary>
    /// NetworkSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class NetworkSettingView : UserControl
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public NetworkSettingView()
        {
            InitializeComponent();

            var boundSettings = Resources["Settings"] as Settings;
            try
            {
                // A failure here is only logged, so the view still opens with whatever settings
                // are stored.
                InitServerAddressHelper.GetServerDddr();
            }
            catch (Exception ex)
            {
                logger.Error($"NetworkSettingView ex:{ex.Message},stacktrace:{ex.StackTrace},inner:{ex.InnerException}");
            }
            var settings = AppConfigHelper.GetInstance().GetSettings();
            // If the resource is missing or is not a Settings, no saved values are copied into it.
            if (boundSettings != null)
            {
                // Copying onto the existing object keeps bindings that already reference this
                // resource instance showing the new values.
                boundSettings.IpAddress = settings.IpAddress;
                boundSettings.Port = settings.Port;
                boundSettings.UpdateUrl = settings.UpdateUrl;
                boundSettings.StartUpOnAppSystemStart = settings.StartUpOnAppSystemStart;
                boundSettings.StartServiceOnLogin = settings.StartServiceOnLogin;
                boundSettings.LoginOnAppStart = settings.LoginOnAppStart;
                boundSettings.ApplyTaxIncluded = settings.ApplyTaxIncluded;
                boundSettings.UpOfdUrl = settings.UpOfdUrl;
                boundSettings.IsCustomized = settings.IsCustomized;
                boundSettings.IsWriteHXDB = settings.IsWriteHXDB;
                boundSettings.BackupAddress = settings.BackupAddress;
            }
        }
        public void RefreshEnable()
        {
        }

        private void OnConfirm(object sender, RoutedEventArgs e)
        {
            DialogHost.Close(this);
        }

        private void SetStartup(Settings settings)
        {
            try
            {
                // Opened writable so values can be deleted; if the key can't be opened, the ?.
                // calls skip the null result.
                var runKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                // Any existing value named SyvoLin is removed first. Passing false means no
                // exception is thrown when the value is absent.
                runKey?.DeleteValue("SyvoLin", false);
                runKey?.Close();

                // Reopened writable after the first handle was closed, for the entry named after
                // this assembly.
                var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                var rebootRegeditPath = System.Reflection.Assembly.GetEntryAssembly().Location;//获取.exe文件路径
                var appName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                // The entry is written only when start-up with the system is on and the entry
                // assembly has a location; otherwise it is removed, with no error if absent.
                if (settings.StartUpOnAppSystemStart && rebootRegeditPath != null)
                {
                    string path = System.Windows.Forms.Application.ExecutablePath;
                    // ExpandString lets environment variables in the stored path be expanded when
                    // the value is read.
                    key?.SetValue(appName, path, RegistryValueKind.ExpandString);
                }
                else
                {
                    key?.DeleteValue(appName, false);
                }
                key?.Close();
            }
            catch(Exception ex)
            {
                // Registry failures are logged and swallowed, so the dialog still closes after the
                // settings were saved.
                logger.Error("Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " +(ex.InnerException!=null ? ex.InnerException.ToString() : ""));
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogHost.Close(this);
        }

        private void SaveConfirm(object sender, RoutedEventArgs e)
        {
            var boundSettings = Resources["Settings"] as Settings;
            // Surrounding whitespace is removed before the values are saved.
            boundSettings.IpAddress = boundSettings.IpAddress.Trim();
            boundSettings.Port = boundSettings.Port.Trim();
            AppConfigHelper.GetInstance().SaveSettings(boundSettings);
            // Runs after saving, so the Run entry follows the StartUpOnAppSystemStart value just
            // stored.
            SetStartup(boundSettings);
            DialogHost.Close(this);
        }
    }
}
