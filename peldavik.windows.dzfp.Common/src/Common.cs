namespace peldavik.windows.dzfp.Common
{
    /// <summary>
    /// Values the tax software's result files and the invoice history share.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// RETURNCODE of an e-invoice issued.
        /// </summary>
        public const string SuccessEinvoice = "00000000";

        /// <summary>
        /// RETURNCODE of a paper invoice issued.
        /// </summary>
        public const string SuccessPaper = "00000000";

        /// <summary>
        /// 发票介质: electronic.
        /// </summary>
        public const string Dzfp = "电子发票";
    }
}
