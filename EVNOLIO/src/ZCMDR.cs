/*
 * Sends a registration-code import request through Skpc with a fixed zcmxx value.
 */
namespace EVNOLIO {
    internal class ZCMDR {
        public static void Operate() {
            Skpc op = new Skpc("ZCMDR", "注册码信息导入");
            op.AddNode("zcmxx", "<REGISTRATION_CODE>");
            op.Operate(true);
        }
    }
}
