using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SOLRELIO.Util
{
	/// <summary>
	/// Provides Serialization/Deserialization utilities
	/// </summary>
	/// <typeparam name="T">The type of object to serialize/deserialize</typeparam>
	public class Serializer<T> {

		/// <summary>
		/// Serialize an object.
		/// </summary>
		/// <param name="objectToSerialize">Object to be serialized.</param>
		/// <returns>A string with serialized XML data.</returns>
		public static string SerializeObject(T objectToSerialize)
		{
			string xmlString = null;
			try
			{
				MemoryStream memStream = new MemoryStream();
				XmlSerializer xmlizer = new XmlSerializer(typeof(T));
				// UTF8 here writes a byte order mark, which GetString keeps as a leading U+FEFF
				// character in the returned text.
				XmlTextWriter xmlWTxtWrite = new XmlTextWriter (memStream, Encoding.UTF8);  // BOM
			    
				xmlizer.Serialize(xmlWTxtWrite, objectToSerialize) ;
				memStream = (MemoryStream)xmlWTxtWrite.BaseStream;
				xmlString = Encoding.UTF8.GetString(memStream.ToArray());

				return xmlString;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				return null;
			}
		}

		/// <summary>
		/// Create an objext from serialized XML data.
		/// </summary>
		/// <param name="pXmlizedString"></param>
		/// <returns></returns>
		public static T DeserializeObject(string pXmlizedString)
		{
			Guard.ArgumentNotNull(pXmlizedString, "pXmlizedString");

			XmlSerializer xs = new XmlSerializer(typeof(T));
			MemoryStream memoryStream = new MemoryStream(new UTF8Encoding().GetBytes(pXmlizedString));
			// DTDs are refused and no external resources are resolved while the XML is read.
			XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

			using (XmlReader xmlReader = XmlReader.Create(memoryStream, settings))
			{
				return (T)xs.Deserialize(xmlReader);
			}
		}
	}
}
