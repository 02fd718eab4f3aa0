namespace EVNOLIO {
    internal class ZSXXCX {
        internal string swjgdm; //主管税务机关代码
        internal string swjgmc; //主管税务机关名称

        // keypwd 证书口令
        internal static ZSXXCX Operate(string certPassword, bool triggerOperateFailed = true) {
            Skpc op = new Skpc("ZSXXCX", "证书信息查询");
            op.AddNode("keypwd", certPassword);

            op.Operate(triggerOperateFailed);
            return new ZSXXCX {
                swjgdm = op.GetValue("swjgdm"),
                swjgmc = op.GetValue("swjgmc"),
            };
        }
    }
}
