namespace EVNOLIO {
    internal class FPZF {
        // fplxdm 发票类型代码
        // zflx 作废类型：1 已开发票作废
        // zfr 作废人
        internal static void Operate(string nsrsbh, string skpbh, string skpkl, string certPassword, string fplxdm, string fpdm, string fphm, string zfr) {
            Skpc op = new Skpc("FPZF", "发票作废");
            op.AddNode("nsrsbh", nsrsbh);
            op.AddNode("skpbh", skpbh);
            op.AddNode("skpkl", skpkl);
            op.AddNode("keypwd", certPassword);
            op.AddNode("fplxdm", fplxdm);
            op.AddNode("zflx", "1");
            op.AddNode("fpdm", fpdm);
            op.AddNode("fphm", fphm);
            op.AddNode("zfr", zfr);
            op.Operate(true);
        }
    }
}
