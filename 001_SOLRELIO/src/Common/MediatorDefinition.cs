using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A mediator of a widget: Type names its class, Page the page whose controls it works on.
	/// </summary>
	[Serializable]
	public class MediatorDefinition : ElementDefinition
	{
		[ConfigXMLField("page")]
		public string Page { get; set; }
	}
}
