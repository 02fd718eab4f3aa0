using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;

namespace EVNOLIO {
    /// <summary>
    /// One request document per instance; build it with AddNode, then call Operate before
    /// reading results with GetValue. The newer form of Skpc_Old, without the verify element.
    /// </summary>
    internal class Skpc {
        private XmlDocument _doc;

        private XmlDocument _retDoc;
        [DllImport("yyskpc.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int SetVerifyFlagX(int flag);
        // The request goes as the GBK bytes its declaration names, NUL-terminated.
        [DllImport("yyskpc.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr OperateDiskF(byte[] xml);

        public static event OperateEventHandler SkpcOperateFailed;

        internal Skpc(string id, string comment) {
            _doc = new XmlDocument();
            _doc.AppendChild(_doc.CreateXmlDeclaration("1.0", "gbk", null));
            XmlElement xe_business = _doc.CreateElement("business");
            xe_business.Attributes.Append(_doc.CreateAttribute("id")).Value = id;
            xe_business.Attributes.Append(_doc.CreateAttribute("comment")).Value = comment;
            _doc.AppendChild(xe_business);

            XmlElement xe_body = _doc.CreateElement("body");
            xe_body.Attributes.Append(_doc.CreateAttribute("yylxdm")).Value = "1";
            xe_business.AppendChild(xe_body);

            xe_body.AppendChild(_doc.CreateElement("input"));
        }

        internal XmlNode AddNode(string name, string value) {
            XmlNode xn_input = _doc.SelectSingleNode("business/body/input");
            XmlNode xn = xn_input.AppendChild(_doc.CreateElement(name));
            xn.InnerText = value;
            return xn;
        }

        /// <summary>
        /// Throws on any returncode other than 0, with BusinessCode and BusinessMsg in Data;
        /// SkpcOperateFailed is raised first only when triggerOperateFailed is set.
        /// </summary>
        internal void Operate(bool triggerOperateFailed) {
            // A named mutex serializes device access across all processes that use this name.
            using (Mutex mutex = new Mutex(false, "mutex_yyeinvoicev3_bw_operate")) {
                try {
                    mutex.WaitOne();
                } catch (AbandonedMutexException) {
                    // The owner died; ownership is still granted, so the call proceeds.
                }
                try {
                    SetVerifyFlagX(0);
                    byte[] request = Encoding.GetEncoding("GBK").GetBytes(_doc.InnerXml + "\0");
                    // The reply is read as a UTF-16 string from the returned pointer.
                    string xml = Marshal.PtrToStringUni(OperateDiskF(request));
                    _retDoc = new XmlDocument();
                    _retDoc.LoadXml(xml);
                    XmlNode xn_returncode = _retDoc.SelectSingleNode("business/body/output/returncode");
                    if (xn_returncode == null) {
                        throw new Exception("找不到returncode节点");
                    }
                    if (xn_returncode.InnerText != "0") {
                        XmlNode xn_returnmsg = _retDoc.SelectSingleNode("business/body/output/returnmsg");
                        string msg = xn_returnmsg.InnerText;
                        Exception ex = new Exception(msg);
                        ex.Data["BusinessMsg"] = msg;
                        ex.Data["BusinessCode"] = xn_returncode.InnerText.Trim();
                        if (triggerOperateFailed && SkpcOperateFailed != null) {
                            SkpcOperateFailed(this, OperateEventArgs.MakeArgs(xn_returncode.InnerText.Trim(), msg, ex));
                        }
                        throw ex;
                    }
                } finally {
                    mutex.ReleaseMutex();
                }
            }
        }

        internal string GetValue(string name) {
            // Throws NullReferenceException when the output node is absent.
            return _retDoc.SelectSingleNode("business/body/output/" + name).InnerText;
        }
    }
}
