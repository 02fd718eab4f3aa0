/*
 * Builds a business XML request, passes it to OperateDiskF in yyskpc.dll, and exposes the parsed
 * reply. Callers construct the request, add input with AddNode, AddChild and AddAttribute, call
 * Operate, and then read output with GetNode or GetValue. Only Operate sets the reply document. A
 * named system mutex is held around the native call, so callers that use the same name on one
 * machine run one at a time.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;

namespace EVNOLIO {
    internal class Skpc_Old {
        private XmlDocument _doc;

        private XmlDocument _retDoc;
        [DllImport("yyskpc.dll", CallingConvention = CallingConvention.StdCall)]
        internal static extern int SetVerifyFlagX(int flag);
        [DllImport("yyskpc.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr OperateDiskF(string xml);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);
        [DllImport("kernel32.dll")]
        static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);
        [DllImport("kernel32.dll")]
        static extern bool ReleaseMutex(IntPtr hMutex);
        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr hObject);
        /// <summary>
        /// The event is static, so every instance raises to the same subscribers; handlers run
        /// before the exception is thrown.
        /// </summary>
        public static event OperateEventHandler SkpcOperateFailed;

        private bool canRetry(Int32 times) {
            return false;
        }

        /// <summary>
        /// The request holds business (with id and comment attributes), which contains body, where
        /// yylxdm is 1 and an empty input element sits. A verify element holding the verify text
        /// comes after body.
        /// </summary>
        internal Skpc_Old(string id, string comment, string verify) {
            _doc = new XmlDocument();
            _doc.AppendChild(_doc.CreateXmlDeclaration("1.0", "gbk", null));
            XmlElement xe_business = _doc.CreateElement("business");
            xe_business.Attributes.Append(_doc.CreateAttribute("id")).Value = id;
            xe_business.Attributes.Append(_doc.CreateAttribute("comment")).Value = comment;
            _doc.AppendChild(xe_business);

            XmlElement xe_body = _doc.CreateElement("body");
            xe_body.Attributes.Append(_doc.CreateAttribute("yylxdm")).Value = "1";
            xe_business.AppendChild(xe_body);

            XmlElement xe_input = _doc.CreateElement("input");
            xe_body.AppendChild(xe_input);

            XmlElement xe_verify = _doc.CreateElement("verify");
            xe_business.AppendChild(xe_verify).InnerText = verify;
        }

        /// <summary>
        /// Appends under business/body/input in call order, so repeated names give repeated
        /// elements.
        /// </summary>
        internal XmlNode AddNode(string name, string value) {
            XmlNode xn_input = _doc.SelectSingleNode("business/body/input");
            XmlNode xn = xn_input.AppendChild(_doc.CreateElement(name));
            xn.InnerText = value;
            return xn;
        }

        /// <summary>
        /// The new element belongs to _doc, so node must come from this same request; AppendChild
        /// throws for a node from another XmlDocument.
        /// </summary>
        internal XmlNode AddChild(XmlNode node, string name, string value) {
            XmlNode xn = node.AppendChild(_doc.CreateElement(name));
            xn.InnerText = value;
            return xn;
        }

        internal void AddAttribute(XmlNode node, string name, string value) {
            node.Attributes.Append(_doc.CreateAttribute(name)).Value = value;
        }

        internal void Operate() {
            // With bInitialOwner false, this call creates or opens the shared mutex without taking
            // it; the wait below acquires it.
            IntPtr hMutex = CreateMutex(IntPtr.Zero, false, "mutex_yyeinvoicev3_bw_operate");
            if (IntPtr.Zero == hMutex) {
                throw new Exception("CreateMutex failed");
            }

            // 0xFFFFFFFF is INFINITE, so the call blocks until the mutex is free.
            uint ret = WaitForSingleObject(hMutex, 0xFFFFFFFF);
            switch (ret) {
                case 0: // WAIT_OBJECT_0
                // 0x80 is WAIT_ABANDONED: an earlier owner ended without releasing, yet ownership
                // passes to this thread, so the call proceeds.
                case 0x00000080:
                    try {
                        Int32 times = 0;
                        while (true) {
                            SetVerifyFlagX(0);
                            // The native result is read as a UTF-16 string and must be well-formed
                            // XML, or LoadXml throws.
                            string xml = Marshal.PtrToStringUni(OperateDiskF(_doc.InnerXml));
                            _retDoc = new XmlDocument();
                            _retDoc.LoadXml(xml);
                            XmlNode xn_returncode = _retDoc.SelectSingleNode("business/body/output/returncode");
                            if (xn_returncode == null) {
                                throw new Exception("找不到returncode节点");
                            }

                            // Any returncode other than exactly "0", including "0" padded with
                            // spaces, counts as a failure.
                            if (xn_returncode.InnerText != "0") {
                                XmlNode xn_returnmsg = _retDoc.SelectSingleNode("business/body/output/returnmsg");
                                // times counts failed attempts. When canRetry allows another
                                // attempt, the failure is appended to a daily log under the user's
                                // documents folder and the loop waits one second before resending.
                                if (canRetry(times++)) {
                                    string errText = string.Format("{0}----retCode:{1},retmsg:{2},retry time:{3}\r\n", DateTime.Now.ToString("yyyyMMdd HH:mm:ss"), xn_returncode.InnerText, xn_returnmsg.InnerText, times);
                                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "YYEinvoiceClientV2", "log");
                                    string logFile = string.Format("hwc_skpc_old_{0}.txt", DateTime.Now.ToString("yyyyMMdd"));
                                    if (!Directory.Exists(folder)) {
                                        Directory.CreateDirectory(folder);
                                    }

                                    string logPath = Path.Combine(folder, logFile);
                                    File.AppendAllText(logPath, errText);
                                    Thread.Sleep(1000);
                                } else {
                                    Exception ex = new Exception(xn_returnmsg.InnerText);
                                    // BusinessMsg and BusinessCode carry the reply's message and
                                    // trimmed code for handlers and callers.
                                    ex.Data["BusinessMsg"] = xn_returnmsg.InnerText;
                                    ex.Data["BusinessCode"] = xn_returncode.InnerText.Trim();
                                    if (SkpcOperateFailed != null) {
                                        OperateEventArgs args = OperateEventArgs.MakeArgs(xn_returncode.InnerText.Trim(), xn_returnmsg.InnerText, ex);
                                        SkpcOperateFailed(this, args);
                                    }

                                    throw ex;
                                }
                            } else {
                                break;
                            }
                        }
                    } catch (Exception ex) {
                        throw ex;
                    } finally {
                        // Released and closed on success and on every error path, so later callers
                        // are not blocked and no handle is left open.
                        ReleaseMutex(hMutex);
                        CloseHandle(hMutex);
                    }
                    break;

                // Any other wait result means the mutex was not acquired, so the handle is closed
                // but not released.
                default:
                    CloseHandle(hMutex);
                    throw new Exception("WaitForSingleObject returns " + ret);
            }
        }

        internal XmlNode GetNode(string name) {
            // Valid only after Operate has run. Returns null when the output has no such element,
            // and GetValue then throws NullReferenceException.
            return _retDoc.SelectSingleNode("business/body/output/" + name);
        }

        internal string GetValue(string name) {
            return GetNode(name).InnerText;
        }
    }
}
