namespace EVNOLIO {
    internal class FPCX {
        internal string fpdm;
        internal string fphm;
        internal string kprq; //开票日期 yyyyMMddHHmmss
        internal string skm;
        internal string jym;
        internal string je;
        internal string se;
        internal string fpzt; //发票状态：00 正数 01 作废
        internal string sczt; //上传状态：0 未上传 1 已上传

        // cxfs 查询方式：0 按代码号码，1 第一张未上传（离线）发票
        internal static FPCX Operate(string nsrsbh, string skpbh, string skpkl, string fplxdm, string cxfs, string fpdm, string fphm) {
            Skpc op = new Skpc("FPCX", "发票查询");
            op.AddNode("nsrsbh", nsrsbh);
            op.AddNode("skpbh", skpbh);
            op.AddNode("skpkl", skpkl);
            op.AddNode("fplxdm", fplxdm);
            op.AddNode("cxfs", cxfs);
            op.AddNode("fpdm", fpdm);
            op.AddNode("fphm", fphm);

            op.Operate(true);
            return new FPCX {
                fpdm = op.GetValue("fpdm"),
                fphm = op.GetValue("fphm"),
                kprq = op.GetValue("kprq"),
                skm = op.GetValue("skm"),
                jym = op.GetValue("jym"),
                je = op.GetValue("je"),
                se = op.GetValue("se"),
                fpzt = op.GetValue("fpzt"),
                sczt = op.GetValue("sczt"),
            };
        }
    }
}
