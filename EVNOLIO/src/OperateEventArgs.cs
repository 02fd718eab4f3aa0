using System;

namespace EVNOLIO {
    internal class OperateEventArgs : EventArgs {
        internal string Code;
        internal string Message;
        internal Exception Exception;

        internal static OperateEventArgs MakeArgs(string code, string msg, Exception ex) {
            return new OperateEventArgs { Code = code, Message = msg, Exception = ex };
        }
    }
}
