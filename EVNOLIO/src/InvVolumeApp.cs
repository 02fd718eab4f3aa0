namespace EVNOLIO {
    /// <summary>
    /// 发票卷（领购信息）
    /// </summary>
    public class InvVolumeApp {
        public string fplxdm; //发票类型代码
        public string fpdm;   //发票代码
        public string qshm;   //起始号码
        public string zzhm;   //终止号码
        public string fpfs;   //发票份数
        public string syfs;   //剩余份数
        public string lgrq;   //领购日期 yyyyMMdd
        public string dzkpxe; //单张开票限额
    }
}
