/*
 * Uploads a red-letter notice request through Skpc and repackages the reply as a new FPXT XML
 * string. The caller's request XML is inserted under RedInvReqBill, and the call runs with fplxdm
 * fixed to 004. The returncode, returnmsg and xxbbh reply values are then copied into FPXT/OUTPUT
 * together with the caller's sqdh. Any failure along the way is rethrown with a suffix added to
 * its message.
 */
using System;
using System.Xml;

namespace EVNOLIO {
    internal class HZTZDSC {
        public static string Operate(string nsrsbh, string skpbh, string skpkl, string certPassword, string ipAddr, string port, string xml, string sqdh) {
            try {
                Skpc op = new Skpc("HZTZDSC", "红字通知单上传");
                op.AddNode("nsrsbh", nsrsbh);
                op.AddNode("skpbh", skpbh);
                op.AddNode("skpkl", skpkl);
                op.AddNode("keypwd", certPassword);
                op.AddNode("svrIp", ipAddr);
                op.AddNode("svrPort", port);
                op.AddNode("fplxdm", "004");

                // InnerXml parses xml as a fragment, so malformed input throws XmlException here,
                // before the request is sent.
                op.AddNode("RedInvReqBill", "").InnerXml = xml;
                op.Operate(true);

                XmlDocument doc = new XmlDocument();
                XmlElement xe_fpxt = doc.CreateElement("FPXT");
                doc.AppendChild(xe_fpxt);

                XmlElement xe_output = doc.CreateElement("OUTPUT");
                xe_fpxt.AppendChild(xe_output);

                XmlElement xe_code= doc.CreateElement("CODE"); xe_code.InnerText = op.GetValue("returncode");
                xe_output.AppendChild(xe_code);

                XmlElement xe_mess = doc.CreateElement("MESS"); xe_mess.InnerText = op.GetValue("returnmsg");
                xe_output.AppendChild(xe_mess);

                XmlElement xe_data = doc.CreateElement("DATA");
                xe_output.AppendChild(xe_data);

                XmlElement xe_redInvReqBill = doc.CreateElement("RedInvReqBill");
                xe_data.AppendChild(xe_redInvReqBill);

                // ReqBillNo echoes the caller's sqdh; it is not a value from the reply.
                XmlElement xe_reqBillNo = doc.CreateElement("ReqBillNo"); xe_reqBillNo.InnerText = sqdh;
                xe_redInvReqBill.AppendChild(xe_reqBillNo);

                XmlElement xe_resBillNo = doc.CreateElement("ResBillNo"); xe_resBillNo.InnerText = op.GetValue("xxbbh");
                xe_redInvReqBill.AppendChild(xe_resBillNo);

                // Both status elements are always written empty.
                XmlElement xe_statusDM = doc.CreateElement("StatusDM"); xe_statusDM.InnerText = string.Empty;
                xe_redInvReqBill.AppendChild(xe_statusDM);

                XmlElement xe_statusMC = doc.CreateElement("StatusMC"); xe_statusMC.InnerText = string.Empty;
                xe_redInvReqBill.AppendChild(xe_statusMC);

                return doc.InnerXml;
            } catch (Exception ex) {
                // Only the message survives; the original exception is not attached as an inner
                // exception.
                throw new Exception(ex.Message + "(红字通知单上传)");
            }
        }
    }
}
