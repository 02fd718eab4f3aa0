namespace EVNOLIO {
    internal class SKPXXCX {
        internal string nsrsbh;  //纳税人识别号
        internal string skpbh;   //税控盘编号
        internal string kpjh;    //开票机号（数字）
        internal string fplxdm;  //发票类型代码，每3位一种
        internal string dqsz;    //当前时钟 yyyyMMddHHmmss

        // skpkl 税控盘口令
        internal static SKPXXCX Operate(string skpkl, bool triggerOperateFailed = true) {
            Skpc op = new Skpc("SKPXXCX", "税控盘信息查询");
            op.AddNode("skpkl", skpkl);

            op.Operate(triggerOperateFailed);
            return new SKPXXCX {
                nsrsbh = op.GetValue("nsrsbh"),
                skpbh = op.GetValue("skpbh"),
                kpjh = op.GetValue("kpjh"),
                fplxdm = op.GetValue("fplxdm"),
                dqsz = op.GetValue("dqsz"),
            };
        }
    }
}
