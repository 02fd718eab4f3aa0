namespace peldavik.windows.dzfp.TaxDevice
{
    /// <summary>
    /// 口令校验结果. The devices return Sussess, Passwrod_error and Error_unknown; the views test
    /// the same results under the names Right/Successed, Wrong and Error.
    /// </summary>
    public enum CheckPassword
    {
        Sussess,
        Right = Sussess,
        Successed = Sussess,

        Passwrod_error,
        Wrong = Passwrod_error,

        Error_unknown,
        Error = Error_unknown,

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
