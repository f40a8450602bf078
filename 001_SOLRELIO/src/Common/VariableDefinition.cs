using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// The definition of a device variable: its data type, format, labels and unit.
	/// </summary>
	[Serializable]
	public class VariableDefinition : ElementDefinition
	{
		[ConfigXMLField("formatString")]
		public string FormatString { get; set; }

		[ConfigXMLField("label")]
		public string Label { get; set; }

		[ConfigXMLField("prefixLabel")]
		public string PrefixLabel { get; set; }

		/// <summary>
		/// The name of the variable that holds the unit of this one.
		/// </summary>
		[ConfigXMLField("unit")]
		public string Unit { get; set; }

		/// <summary>
		/// The name of the variable that holds the text of a special unit.
		/// </summary>
		[ConfigXMLField("specialUnit")]
		public string SpecialUnit { get; set; }

		/// <summary>
		/// The name of the enumeration the values of this variable are chosen from.
		/// </summary>
		[ConfigXMLField("enumeration")]
		public string Enumeration { get; set; }

		[ConfigXMLField("isCacheable")]
		public bool IsCacheable { get; set; }
	}
}
