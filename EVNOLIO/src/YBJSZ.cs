/*
 * Sends page margin settings for one invoice type through Skpc, passing only fplxdm, top and left,
 * with no taxpayer or certificate values.
 */
namespace EVNOLIO {
    internal class YBJSZ {
        // fplxdm 发票类型代码
        // left 页边距-左边距
        // top 页边距-顶边距
        internal static void Operate(string fplxdm, string left, string top) {
            Skpc op = new Skpc("YBJSZ", "页边距设置");
            op.AddNode("fplxdm", fplxdm);
            op.AddNode("top", top);
            op.AddNode("left", left);
            op.Operate(true);
        }
    }
}
