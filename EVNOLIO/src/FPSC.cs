namespace EVNOLIO {
    internal class FPSC {
        internal int fpzs;    //未上传发票张数
        internal string fpmx; //发票明细（czlx 1 时）

        // fplxdm 发票类型代码
        // czlx 操作类型：0 只查询未上传张数，1 读出下一张未上传发票的明细
        // fpzs 本次最多读取张数
        internal static FPSC Operate(string nsrsbh, string skpbh, string skpkl, string fplxdm, string czlx, string fpzs, string certPassword) {
            Skpc op = new Skpc("FPSC", "发票上传");
            op.AddNode("nsrsbh", nsrsbh);
            op.AddNode("skpbh", skpbh);
            op.AddNode("skpkl", skpkl);
            op.AddNode("keypwd", certPassword);
            op.AddNode("fplxdm", fplxdm);
            op.AddNode("czlx", czlx);
            op.AddNode("fpzs", fpzs);

            op.Operate(true);
            return new FPSC {
                fpzs = int.Parse(op.GetValue("fpzs")),
                fpmx = op.GetValue("fpmx"),
            };
        }
    }
}
