using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// One item of a configured read group.
	/// </summary>
	[Serializable]
	public class GroupItemDefinition : ElementDefinition
	{
		[ConfigXMLField("label")]
		public string Label { get; set; }

		[ConfigXMLField("includeIf")]
		public string IncludeIf { get; set; }
	}
}
