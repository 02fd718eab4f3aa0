/*
 * Queries the upload result for one invoice type through Skpc. It passes the server address and
 * port along with the credentials, and returns the count read from fpjgzs.
 */
namespace EVNOLIO {
    internal class FPSCJG {
        internal int fpjgzs;

        // fplxdm 发票类型代码
        internal static FPSCJG Operate(string nsrsbh, string skpbh, string skpkl, string certPassword, string svrIp, string svrPort, string fplxdm) {
            Skpc op = new Skpc("FPSCJG", "发票上传结果");
            op.AddNode("nsrsbh", nsrsbh);
            op.AddNode("skpbh", skpbh);
            op.AddNode("skpkl", skpkl);
            op.AddNode("keypwd", certPassword);
            op.AddNode("svrIp", svrIp);
            op.AddNode("svrPort", svrPort);
            op.AddNode("fplxdm", fplxdm);

            op.Operate(true);

            // int.Parse throws FormatException when fpjgzs is empty or not a number.
            return new FPSCJG {
                fpjgzs = int.Parse(op.GetValue("fpjgzs")),
            };
        }
    }
}
