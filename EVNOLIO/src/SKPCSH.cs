namespace EVNOLIO {
    internal class SKPCSH {
        /// <summary>
        /// Reads the seed the device gives for initialization (获取初始化种子).
        /// </summary>
        internal static string GetSeed(string skpkl) {
            Skpc op = new Skpc("HQCSHZZ", "获取初始化种子");
            op.AddNode("skpkl", skpkl);
            op.Operate(true);
            return op.GetValue("zz");
        }

        // data 局端按种子返回的初始化数据
        internal static void Operate(string skpkl, string data) {
            Skpc op = new Skpc("SKPCSH", "税控盘初始化");
            op.AddNode("skpkl", skpkl);
            op.AddNode("csxx", data);
            op.Operate(true);
        }
    }
}
