using System;
using System.Xml;

namespace EVNOLIO {
    internal class HZTZDSC {
        /// <summary>
        /// Uploads a red-invoice notice and wraps the device reply in an FPXT/OUTPUT document,
        /// echoing sqdh as ReqBillNo.
        /// </summary>
        public static string Operate(string nsrsbh, string skpbh, string skpkl, string certPassword, string ipAddr, string port, string xml, string sqdh) {
            try {
                Skpc op = new Skpc("HZTZDSC", "红字通知单上传");
                op.AddNode("nsrsbh", nsrsbh);
                op.AddNode("skpbh", skpbh);
                op.AddNode("skpkl", skpkl);
                op.AddNode("keypwd", certPassword);
                op.AddNode("svrIp", ipAddr);
                op.AddNode("svrPort", port);
                // The invoice type code is fixed at 004 for this request.
                op.AddNode("fplxdm", "004");

                // The caller's xml is inserted as markup, so it must be well-formed and is placed
                // unescaped.
                op.AddNode("RedInvReqBill", "").InnerXml = xml;
                op.Operate(true);

                XmlDocument doc = new XmlDocument();
                XmlElement xe00 = doc.CreateElement("FPXT");
                doc.AppendChild(xe00);

                XmlElement xe01 = doc.CreateElement("OUTPUT");
                xe00.AppendChild(xe01);

                XmlElement xe10= doc.CreateElement("CODE"); xe10.InnerText = op.GetValue("returncode");
                xe01.AppendChild(xe10);

                XmlElement xe11 = doc.CreateElement("MESS"); xe11.InnerText = op.GetValue("returnmsg");
                xe01.AppendChild(xe11);

                XmlElement xe20 = doc.CreateElement("DATA");
                xe01.AppendChild(xe20);

                XmlElement xe30 = doc.CreateElement("RedInvReqBill");
                xe20.AppendChild(xe30);

                XmlElement xe40 = doc.CreateElement("ReqBillNo"); xe40.InnerText = sqdh;
                xe30.AppendChild(xe40);

                // ResBillNo comes from the device's xxbbh output; GetValue throws if it is
                // missing.
                XmlElement xe42 = doc.CreateElement("ResBillNo"); xe42.InnerText = op.GetValue("xxbbh");
                xe30.AppendChild(xe42);

                // Status code and name are always returned empty.
                XmlElement xe43 = doc.CreateElement("StatusDM"); xe43.InnerText = string.Empty;
                xe30.AppendChild(xe43);

                XmlElement xe44 = doc.CreateElement("StatusMC"); xe44.InnerText = string.Empty;
                xe30.AppendChild(xe44);

                return doc.InnerXml;
            } catch (Exception ex) {
                // Wraps every failure, keeping only the message and adding the operation label;
                // the original stack and Data entries are lost.
                throw new Exception(ex.Message + "(红字通知单上传)");
            }
        }
    }
}
