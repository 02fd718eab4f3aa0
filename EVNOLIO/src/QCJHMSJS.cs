namespace EVNOLIO {
    internal class QCJHMSJS {
        /// <summary>
        /// Returns the random value the device computes from the chassis number (车架号).
        /// </summary>
        internal static string Operate(string skpbh, string skpkl, string cjh) {
            Skpc op = new Skpc("QCJHMSJS", "车架号码随机数");
            op.AddNode("skpbh", skpbh);
            op.AddNode("skpkl", skpkl);
            op.AddNode("cjh", cjh);
            op.Operate(true);
            return op.GetValue("sjs");
        }
    }
}
