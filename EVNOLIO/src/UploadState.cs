/*
 * Parses a business XML string into two attributes of body plus one name-to-value dictionary per
 * group element, kept in document order.
 */
using System.Collections.Generic;
using System.Xml;

namespace EVNOLIO {
    internal class UploadState {
        internal string skpbh;
        internal string nsrsbh;
        internal List<Dictionary<string, string>> groupList;

        internal void Load(string xml) {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            XmlNode xn_body = doc.SelectSingleNode("business/body");
            // The field skpbh is filled from the attribute named skph; a missing body or attribute
            // throws NullReferenceException.
            this.skpbh = xn_body.Attributes["skph"].Value;
            this.nsrsbh = xn_body.Attributes["nsrsbh"].Value;

            XmlNodeList xnl_group = doc.SelectNodes("business/body/group");
            this.groupList = new List<Dictionary<string, string>>();
            foreach (XmlNode xn_group in xnl_group) {
                XmlNodeList xnl_data = xn_group.SelectNodes("data");
                Dictionary<string, string> dict = new Dictionary<string, string>();
                foreach (XmlNode xn_data in xnl_data) {
                    string name = xn_data.Attributes["name"].Value;
                    string value = xn_data.Attributes["value"].Value;
                    // Dictionary.Add throws ArgumentException if a group repeats a data name, and
                    // a group with no data yields an empty dictionary.
                    dict.Add(name, value);
                }
                this.groupList.Add(dict);
            }
        }
    }
}
