namespace EVNOLIO {
    internal class GPXXCX {
        internal string dqfpdm; //当前发票代码
        internal string dqfphm; //当前发票号码
        internal string fpdm;   //发票卷：发票代码
        internal string qshm;   //起始号码
        internal string zzhm;   //终止号码
        internal string fpfs;   //发票份数
        internal string syfs;   //剩余份数
        internal string lgrq;   //领购日期

        // fplxdm 发票类型代码
        internal static GPXXCX Operate(string nsrsbh, string skpbh, string skpkl, string fplxdm) {
            Skpc op = new Skpc("GPXXCX", "购票信息查询");
            op.AddNode("nsrsbh", nsrsbh);
            op.AddNode("skpbh", skpbh);
            op.AddNode("skpkl", skpkl);
            op.AddNode("fplxdm", fplxdm);

            op.Operate(true);
            return new GPXXCX {
                dqfpdm = op.GetValue("dqfpdm"),
                dqfphm = op.GetValue("dqfphm"),
                fpdm = op.GetValue("fpdm"),
                qshm = op.GetValue("qshm"),
                zzhm = op.GetValue("zzhm"),
                fpfs = op.GetValue("fpfs"),
                syfs = op.GetValue("syfs"),
                lgrq = op.GetValue("lgrq"),
            };
        }
    }
}
