namespace peldavik.windows.dzfp.Common.Helpers
{
    public static class InitServerAddressHelper
    {
        /// <summary>
        /// The platform's address with its scheme, from the network settings: the address the user
        /// set, or the backup address when no address of the user's own is set.
        /// </summary>
        public static string GetServerDddr()
        {
            var settings = AppConfigHelper.GetInstance().GetSettings();
            string address = settings.IpAddress;
            if (!settings.IsCustomized && !string.IsNullOrEmpty(settings.BackupAddress))
            {
                address = settings.BackupAddress;
            }
            return AppConfigHelper.GetInstance().GetBaseUrl(address, settings.Port);
        }
    }
}
