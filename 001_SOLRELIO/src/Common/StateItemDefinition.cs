using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// One state of a state variable: its Value and the value it stands for.
	/// </summary>
	[Serializable]
	public class StateItemDefinition : ElementDefinition
	{
		[ConfigXMLField("enumValue")]
		public string EnumValue { get; set; }
	}
}
