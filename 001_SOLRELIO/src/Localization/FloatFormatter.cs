using System;
using System.Globalization;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// Formats a number as a float with a .NET numeric format string (e.g. "0.0000").
	/// </summary>
	public class FloatFormatter : IValueFormatter
	{
		public void Initialize()
		{
		}

		public string Format(object value, string format)
		{
			if (value == null)
			{
				return string.Empty;
			}
			return Convert.ToSingle(value, CultureInfo.InvariantCulture).ToString(format, CultureInfo.CurrentCulture);
		}
	}
}
