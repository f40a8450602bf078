using System;
using System.Xml;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// Reads one part of a configuration file and knows the file name and line, for messages.
	/// </summary>
	public class ConfigXmlReader : IDisposable
	{
		private XmlReader _Reader;
		private string _Filename;

		public ConfigXmlReader(XmlReader reader, string filename)
		{
			_Reader = reader;
			_Filename = filename;
		}

		/// <summary>
		/// The XML reader underneath, for handlers that read whole elements.
		/// </summary>
		public XmlReader Reader
		{
			get { return _Reader; }
		}

		public string Filename
		{
			get { return _Filename; }
		}

		public int LineNumber
		{
			get
			{
				IXmlLineInfo lineInfo = _Reader as IXmlLineInfo;
				return lineInfo != null ? lineInfo.LineNumber : 0;
			}
		}

		public string Name
		{
			get { return _Reader.Name; }
		}

		public bool Read()
		{
			return _Reader.Read();
		}

		public bool IsStartElement()
		{
			return _Reader.IsStartElement();
		}

		public string GetAttribute(string name)
		{
			return _Reader.GetAttribute(name);
		}

		public void Dispose()
		{
			_Reader.Close();
		}
	}
}
