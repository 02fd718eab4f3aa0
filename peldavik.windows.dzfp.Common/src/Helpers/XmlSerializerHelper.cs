/*
 * Converts objects to and from XML with XmlSerializer. SerializeToXml writes UTF-8 into a memory
 * stream, reads it back line by line and joins the lines with no separator, so line breaks inside
 * values are dropped; a null object gives an empty string. DeserializeToObject reads through an
 * XmlReader that ignores DTDs and resolves no external resources. Malformed XML or a type mismatch
 * throws.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace peldavik.windows.dzfp.Common.Helpers
{
	public static class XmlSerializerHelper
	{
		public static string SerializeToXml<T>(T myObject)
		{
			if (myObject != null)
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
				MemoryStream memoryStream = new MemoryStream();
				XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
				xmlTextWriter.Formatting = Formatting.None;
				xmlSerializer.Serialize(xmlTextWriter, myObject);
				memoryStream.Position = 0L;
				StringBuilder stringBuilder = new StringBuilder();
				using (StreamReader streamReader = new StreamReader(memoryStream, Encoding.UTF8))
				{
					string value;
					while ((value = streamReader.ReadLine()) != null)
					{
						stringBuilder.Append(value);
					}
					streamReader.Close();
				}
				xmlTextWriter.Close();
				return stringBuilder.ToString();
			}
			return string.Empty;
		}

		public static T DeserializeToObject<T>(string xml)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
			StringReader stringReader = new StringReader(xml);
			T result;
			using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
			{
				result = (T)xmlSerializer.Deserialize(xmlReader);
			}
			stringReader.Close();
			return result;
		}
	}
}
