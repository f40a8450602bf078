using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// Base of the configured UI controls.
	/// </summary>
	[Serializable]
	public class ControlDefinition : ElementDefinition
	{
		public ControlDefinition()
		{
			Enabled = true;
			Visible = true;
			Width = -1;
			Height = -1;
		}

		/// <summary>
		/// The resource key of the control's label.
		/// </summary>
		[ConfigXMLField("label")]
		public string Label { get; set; }

		[ConfigXMLField("enabled")]
		public bool Enabled { get; set; }

		[ConfigXMLField("visible")]
		public bool Visible { get; set; }

		/// <summary>
		/// The feature set the device must match for the control to be shown.
		/// </summary>
		[ConfigXMLField("includeIf")]
		public string IncludeIf { get; set; }

		/// <summary>
		/// The resource key of the control's help text.
		/// </summary>
		[ConfigXMLField("description")]
		public string Description { get; set; }

		/// <summary>
		/// The data item the control shows.
		/// </summary>
		[ConfigXMLField("dataItem")]
		public string DataItem { get; set; }

		/// <summary>
		/// The operation a button runs.
		/// </summary>
		[ConfigXMLField("operation")]
		public string Operation { get; set; }

		[ConfigXMLField("maxLength")]
		public int MaxLength { get; set; }

		[ConfigXMLField("textAlignment")]
		public string TextAlignment { get; set; }

		[ConfigXMLField("showUnit")]
		public bool ShowUnit { get; set; }

		[ConfigXMLField("background")]
		public string Background { get; set; }

		/// <summary>
		/// The width; -1 when not set.
		/// </summary>
		[ConfigXMLField("width")]
		public double Width { get; set; }

		/// <summary>
		/// The height; -1 when not set.
		/// </summary>
		[ConfigXMLField("height")]
		public double Height { get; set; }

		/// <summary>
		/// "left,top,right,bottom".
		/// </summary>
		[ConfigXMLField("margin")]
		public string Margin { get; set; }
	}
}
