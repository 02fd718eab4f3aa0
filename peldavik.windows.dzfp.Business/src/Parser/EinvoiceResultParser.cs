using System.Xml.Linq;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.Business.Parser
{
    /// <summary>
    /// The tax software's result of an issued e-invoice: an XML file with the elements FPQQLSH,
    /// JQBH, FP_DM, FP_HM, KPRQ, FP_MW, JYM, EWM, BZ, RETURNCODE and RETURNMSG.
    /// </summary>
    public class EinvoiceResultParser : ITaxResultParser<TaxMechResult>
    {
        public TaxMechResult Parse(string content)
        {
            var doc = XDocument.Parse(content);
            return new TaxMechResult
            {
                Fpqqlsh = XmlHelper.GetValueOfAutoEinvoiceXml(doc, "FPQQLSH"),
                Jqbh = XmlHelper.GetValueOfAutoEinvoiceXml(doc, "JQBH"),
                FpDm = XmlHelper.GetValueOfAutoEinvoiceXml(doc, "FP_DM"),
                FpHm = XmlHelper.GetValueOfAutoEinvoiceXml(doc, "FP_HM"),
                Kprq = XmlHelper.GetValueOfAutoEinvoiceXml(doc, "KPRQ"),
                FpMw = XmlHelper.GetValueOfAutoEinvoiceXml(doc, "FP_MW"),
                Jym = XmlHelper.GetValueOfAutoEinvoiceXml(doc, "JYM"),
                Ewm = XmlHelper.GetValueOfAutoEinvoiceXml(doc, "EWM"),
                Bz = XmlHelper.GetValueOfAutoEinvoiceXml(doc, "BZ"),
                Returncode = XmlHelper.GetValueOfAutoEinvoiceXml(doc, "RETURNCODE"),
                Returnmsg = XmlHelper.GetValueOfAutoEinvoiceXml(doc, "RETURNMSG")
            };
        }
    }
}
