using System.Drawing;

namespace peldavik.windows.dzfp.BillingAssistant.Properties
{
    /// <summary>
    /// The program's resources: the tray icon (LOGO.ico, embedded).
    /// </summary>
    internal static class Resources
    {
        public static Icon LOGO
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("peldavik.windows.dzfp.BillingAssistant.Properties.LOGO.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
