/*
 * Loads the tax card password settings from the current device's config subfolder into the shared
 * AppConfigHelper instance and returns that same stored object. When no file exists, an empty
 * TaxcardPWDSetting is substituted.
 */
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.Common.Helpers
{
    /// <summary>
    /// 从types文件中获取税控信息的帮助类
    /// </summary>
    public static class GetSettingFromFileHelper
    {
        public static TaxcardPWDSetting GetTaxPWDSetting()
        {

            var taxdevice = AbstractTaxDevice.GetTaxDevice();
            AppConfigHelper.GetInstance().TaxcardPwd = ConfigFileHelper.ReadConfig<TaxcardPWDSetting>(taxdevice.TaxCardSettingId, AppConfigHelper.CardPasswordSetting);
            if (AppConfigHelper.GetInstance().TaxcardPwd == null)
            {
                AppConfigHelper.GetInstance().TaxcardPwd = new TaxcardPWDSetting();
            }
            return AppConfigHelper.GetInstance().TaxcardPwd;
        }
    }
}
