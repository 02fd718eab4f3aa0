namespace peldavik.windows.dzfp.TaxDevice
{
    /// <summary>
    /// 离线开票的金额结构体
    /// </summary>
    public struct OfflineInvAmount
    {
        /// <summary>
        /// 税价合计
        /// </summary>
        public double InvTotalAmount { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public double InvAmount { get; set; }
    }
}
