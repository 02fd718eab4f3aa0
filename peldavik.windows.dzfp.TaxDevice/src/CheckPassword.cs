namespace peldavik.windows.dzfp.TaxDevice
{
    /// <summary>
    /// 口令校验结果
    /// </summary>
    public enum CheckPassword
    {
        Sussess,

        Passwrod_error,

        Error_unknown,

        /// <summary>
        /// 口令为空
        /// </summary>
        Null,

        /// <summary>
        /// 没有税控设备
        /// </summary>
        Miss
    }
}
