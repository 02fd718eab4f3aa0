/*
 * Declares four stdcall entry points of TaxInFace.dll, each taking and returning strings with
 * default marshalling. No managed checks surround them here, so callers handle native failures and
 * string contents themselves.
 */
using System.Runtime.InteropServices;

namespace EVNOLIO {
    internal class TaxInFace {
        [DllImport("TaxInFace.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern string ClientToServer(string s1, string s2);
        [DllImport("TaxInFace.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern string DataToHX(string s1, string s2);
        [DllImport("TaxInFace.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern string DataDownOfHX(string s);
        [DllImport("TaxInFace.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern string ServerToClient(string s);
    }
}
