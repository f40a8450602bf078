using System;

namespace SOLRELIO.Configuration
{
	/// <summary>
	/// A configuration element with the common attributes value, type, typeOf, dataType, access and
	/// formatter.
	/// </summary>
	[Serializable]
	public class ElementDefinition : ConfigurationElement
	{
		public ElementDefinition()
		{
		}

		public ElementDefinition(string name) : base(name)
		{
		}

		[ConfigXMLField("value")]
		public string Value { get; set; }

		/// <summary>
		/// A type name, for example the CLR type an ElementTypeDefinition stands for.
		/// </summary>
		[ConfigXMLField("type")]
		public string Type { get; set; }

		/// <summary>
		/// The kind of element, for example the key of its UI template.
		/// </summary>
		[ConfigXMLField("typeOf")]
		public string TypeOf { get; set; }

		[ConfigXMLField("dataType")]
		public virtual string DataType { get; set; }

		[ConfigXMLField("access")]
		public string Access { get; set; }

		/// <summary>
		/// The name of the formatter (formatter section) that shows the value.
		/// </summary>
		[ConfigXMLField("formatter")]
		public string Formatter { get; set; }
	}
}
