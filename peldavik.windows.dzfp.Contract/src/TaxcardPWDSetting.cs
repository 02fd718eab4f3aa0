namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// Holds the device lock password and the CA certificate password exactly as the caller sets
    /// them.
    /// </summary>
    public class TaxcardPWDSetting
    {
        /// <summary>
        /// 税控盘锁住的密码
        /// </summary>
        public string TaxPWD { get; set; }

        /// <summary>
        /// CA证书密码
        /// </summary>
        public string CaPassword { get; set; }

    }
}
