namespace EVNOLIO {
    /// <summary>
    /// 离线开票金额
    /// </summary>
    public struct OfflineInvAmount {
        public double InvAmount;      //金额
        public double InvTotalAmount; //价税合计
    }
}
