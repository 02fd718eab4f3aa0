/*
 * Sends a print request for one invoice through Skpc and reads nothing back. Credentials, invoice
 * type, code, number and printer name become input nodes, alongside fixed print-mode nodes, and
 * Operate(true) runs the request.
 */
namespace EVNOLIO {
    internal class FPDY {
        // nsrsbh 纳税人识别号
        // skpbh 受控平台编号
        // skpkl 受控平台口令
        // fplxdm 发票类型代码
        // fpdm 发票代码（若代码号码均为“自动”则打印蓝票缓存中的下一张未打印的发票）
        // fphm 发票号码（若代码号码均为“自动”则打印蓝票缓存中的下一张未打印的发票）
        // printerName 打印机名称（ "NA"代表自动在机器中选择票据机名称，号码机忽略此参数）
        internal static void Operate(string nsrsbh, string skpbh, string skpkl, string certPassword, string fplxdm, string fpdm, string fphm, string printerName,bool isQD = false) {
            Skpc op = new Skpc("FPDY", "发票打印");
            op.AddNode("nsrsbh", nsrsbh);
            op.AddNode("skpbh", skpbh);
            op.AddNode("skpkl", skpkl);
            op.AddNode("keypwd", certPassword);
            op.AddNode("fplxdm", fplxdm);
            op.AddNode("fpdm", fpdm);
            op.AddNode("fphm", fphm);
            // isQD selects dylx 8, and every other call sends 9; dyfs is always 1.
            if (isQD) {
                op.AddNode("dylx", "8");
            } else {
                op.AddNode("dylx", "9");
            }
            op.AddNode("dyfs", "1");
            op.AddNode("dyjmc", printerName);
            op.Operate(true);
        }
    }
}
