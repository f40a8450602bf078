using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A widget: Type names its control class; its children are its controls and the
	/// children named "operations" and "mediators".
	/// </summary>
	[Serializable]
	public class WidgetDefinition : ControlDefinition
	{
		/// <summary>
		/// True when the widget's changes may be written with Apply.
		/// </summary>
		[ConfigXMLField("canSave")]
		public bool CanSave { get; set; }
	}
}
