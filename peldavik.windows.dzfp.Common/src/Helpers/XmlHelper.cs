/*
 * Finds elements by name anywhere below a document or element and returns their text.
 * GetValueOfAutoEinvoiceXml returns the last match and GetValueOfAutoFirstXml the first; both
 * return null when nothing matches. GetValueOfItemInXml returns match i, or null when i is past
 * the end, and GetSizeOfElementKey counts the matches. The string name carries no namespace, so
 * elements in a namespace don't match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using peldavik.windows.dzfp.Common.Model;

namespace peldavik.windows.dzfp.Common.Helpers
{
	public class XmlHelper
	{
		public static string GetValueOfAutoEinvoiceXml(XDocument doc, string elemKey)
		{
			List<XElement> list = doc.Descendants(elemKey).ToList();
			if (!list.Any())
			{
				return null;
			}
			return list.Last().Value;
		}

		public static string GetValueOfAutoFirstXml(XDocument doc, string elemKey)
		{
			List<XElement> list = doc.Descendants(elemKey).ToList();
			if (!list.Any())
			{
				return null;
			}
			return list.FirstOrDefault()?.Value;
		}

		public static string GetValueOfAutoEinvoiceXml(XElement doc, string elemKey)
		{
			List<XElement> list = doc.Descendants(elemKey).ToList();
			if (!list.Any())
			{
				return null;
			}
			return list.Last().Value;
		}

		public static string GetValueOfItemInXml(XDocument doc, string elemKey, int i)
		{
			List<XElement> list = doc.Descendants(elemKey).ToList();
			if (i >= list.Count)
			{
				return null;
			}
			if (!list.Any())
			{
				return null;
			}
			return list[i].Value;
		}

		public static int GetSizeOfElementKey(XDocument doc, string elemKey)
		{
			return doc.Descendants(elemKey).ToList().Count();
		}
	}
}
