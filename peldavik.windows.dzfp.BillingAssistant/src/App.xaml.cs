using System;
using System.IO;
using System.Windows;
using NLog;
using NLog.Config;
using peldavik.windows.dzfp.Asset.Controls;
using peldavik.windows.dzfp.BillingAssistant.ViewModel;
using peldavik.windows.dzfp.Common.Helpers;

namespace peldavik.windows.dzfp.BillingAssistant
{
    /// <summary>
    /// The program's start: logging from the NLog.config beside the program, the settings of an
    /// older install copied on first run and applied, then the first window for the tax device
    /// present. The windows follow one another, each made before the one before closes, so closing
    /// the program's only window ends it. Without a tax device, its message is shown and the
    /// program ends.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            LogManager.Configuration = new XmlLoggingConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NLog.config"));
            var logger = LogManager.GetCurrentClassLogger();
            logger.Info("发票助手启动");
            ConfigFileHelper.InitConfig();
            try
            {
                AppConfigHelper.MatchPreviewConfig();
                InitWindowHelper.InitWindow(null);
            }
            catch (Exception ex)
            {
                logger.Error($"启动失败 Message: {ex.Message}{Environment.NewLine}StackTrace: {ex.StackTrace}");
                DialogHelper.ShowOK(ex.GetBaseException().Message, "提示");
                Shutdown();
            }
        }
    }
}
