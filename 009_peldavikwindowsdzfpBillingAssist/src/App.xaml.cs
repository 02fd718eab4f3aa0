using System;
using System.IO;
using System.Windows;
using NLog;
using NLog.Config;
using peldavik.windows.dzfp.BillingAssistant.ViewModel;
using peldavik.windows.dzfp.Common.Helpers;

namespace peldavik.windows.dzfp.BillingAssistant
{
    /// <summary>
    /// The program's start: logging from the NLog.config beside the program, the settings of an
    /// older install copied on first run, then the first window for the tax device present. The
    /// windows follow one another, closing the one before, so the program ends only where the code
    /// ends it (Environment.Exit).
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            LogManager.Configuration = new XmlLoggingConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NLog.config"));
            LogManager.GetCurrentClassLogger().Info("发票助手启动");
            ConfigFileHelper.InitConfig();
            InitWindowHelper.InitWindow(null);
        }
    }
}
