using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A group of enumeration items that applies while its condition holds on the device.
	/// </summary>
	[Serializable]
	public class EnumGroupDefinition : ElementDefinition
	{
		[ConfigXMLField("condition")]
		public string Condition { get; set; }
	}
}
