namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 启用设置 (enableSetting.json): "Y" or "N" flags.
    /// </summary>
    public class EnableSettings
    {
        /// <summary>
        /// 开票前结束百旺开票软件
        /// </summary>
        public string KillBw { get; set; } = "Y";

        /// <summary>
        /// 允许设置发票卷
        /// </summary>
        public string EnableSetVolume { get; set; } = "N";

        public static EnableSettings Default()
        {
            return new EnableSettings();
        }
    }
}
