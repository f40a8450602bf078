using System;
using SOLRELIO.Configuration;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A progress bar and its range.
	/// </summary>
	[Serializable]
	public class ProgressBarDefinition : ControlDefinition
	{
		[ConfigXMLField("minimum")]
		public double Minimum { get; set; }

		[ConfigXMLField("maximum")]
		public double Maximum { get; set; }
	}
}
