using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A wizard page: Type names its page class, the children are its controls.
	/// </summary>
	[Serializable]
	public class MethodPageDefinition : ElementDefinition
	{
		/// <summary>
		/// The resource key of the page title.
		/// </summary>
		[ConfigXMLField("label")]
		public string Label { get; set; }

		/// <summary>
		/// True for the page the wizard finishes on.
		/// </summary>
		[ConfigXMLField("isLast")]
		public bool IsLast { get; set; }
	}
}
