/*
 * Asks Skpc for the number of invoices not yet uploaded for one invoice type. Taxpayer, platform,
 * type and certificate values go in as input nodes, the request runs, and two counts are parsed
 * from the reply.
 */
namespace EVNOLIO {
    internal class FPCXWSC {
        internal int wscfpzs;
        internal int wsczffpzs;

        // fplxdm 发票类型代码
        internal static FPCXWSC Operate(string nsrsbh, string skpbh, string skpkl, string certPassword, string fplxdm, bool triggerOperateFailed = true) {
            Skpc op = new Skpc("FPCXWSC", "查询未上传发票数量");
            op.AddNode("nsrsbh", nsrsbh);
            op.AddNode("skpbh", skpbh);
            op.AddNode("skpkl", skpkl);
            op.AddNode("fplxdm", fplxdm);
            op.AddNode("keypwd", certPassword);

            op.Operate(triggerOperateFailed);
            // int.Parse throws FormatException when either reply value is empty or not a number.
            return new FPCXWSC {
                wscfpzs = int.Parse(op.GetValue("wscfpzs")),
                wsczffpzs = int.Parse(op.GetValue("wsczffpzs")),
            };
        }
    }
}
