namespace EVNOLIO {
    /// <summary>
    /// 当前发票代码号码
    /// </summary>
    public struct InvCodeNum {
        public string InvTypeCode; //发票代码
        public string InvNum;      //发票号码
    }
}
