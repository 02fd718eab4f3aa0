namespace EVNOLIO {
    internal class FPKJ {
        internal string fpdm;
        internal string fphm;
        internal string kprq; //开票日期 yyyyMMddHHmmss
        internal string skm;  //税控码（密文）
        internal string jym;  //校验码

        // fplxdm 发票类型代码
        // qdbz 清单标志；tspz 特殊票种（08 成品油）
        // xml 开票数据，原样作为 kpxx 的内容
        internal static FPKJ Operate(string nsrsbh, string skpbh, string skpkl, string certPassword, string fplxdm, string qdbz, string tspz, string czy, string xml) {
            Skpc op = new Skpc("FPKJ", "发票开具");
            op.AddNode("nsrsbh", nsrsbh);
            op.AddNode("skpbh", skpbh);
            op.AddNode("skpkl", skpkl);
            op.AddNode("keypwd", certPassword);
            op.AddNode("fplxdm", fplxdm);
            op.AddNode("qdbz", qdbz);
            op.AddNode("tspz", tspz);
            op.AddNode("kpr", czy);
            // The caller's xml is inserted as markup, so it must be well-formed.
            op.AddNode("kpxx", "").InnerXml = xml;

            op.Operate(true);
            return new FPKJ {
                fpdm = op.GetValue("fpdm"),
                fphm = op.GetValue("fphm"),
                kprq = op.GetValue("kprq"),
                skm = op.GetValue("skm"),
                jym = op.GetValue("jym"),
            };
        }
    }
}
