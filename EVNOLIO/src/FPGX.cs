namespace EVNOLIO {
    internal class FPGX {
        // fplxdm 发票类型代码
        // mxjgmw 局端返回的明细结果密文，写回税控盘
        internal static void Operate(string nsrsbh, string skpbh, string skpkl, string fplxdm, string mxjgmw) {
            Skpc op = new Skpc("FPGX", "发票更新");
            op.AddNode("nsrsbh", nsrsbh);
            op.AddNode("skpbh", skpbh);
            op.AddNode("skpkl", skpkl);
            op.AddNode("fplxdm", fplxdm);
            op.AddNode("mxjgmw", mxjgmw);
            op.Operate(true);
        }
    }
}
