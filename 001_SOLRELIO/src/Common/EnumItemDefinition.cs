using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// One item of an enumeration: its value and the resource keys of its text.
	/// </summary>
	[Serializable]
	public class EnumItemDefinition : ElementDefinition
	{
		[ConfigXMLField("label")]
		public string Label { get; set; }

		[ConfigXMLField("prefixLabel")]
		public string PrefixLabel { get; set; }

		[ConfigXMLField("delimiter")]
		public string Delimiter { get; set; }

		/// <summary>
		/// A feature set the device must match for the item to be listed.
		/// </summary>
		[ConfigXMLField("includeIf")]
		public string IncludeIf { get; set; }

		/// <summary>
		/// A variable whose device value is the item's text.
		/// </summary>
		[ConfigXMLField("specialEnumName")]
		public string SpecialEnumName { get; set; }
	}
}
