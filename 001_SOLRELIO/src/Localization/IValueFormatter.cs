namespace SOLRELIO.Localization
{
	/// <summary>
	/// Turns a device value into the text shown for it.
	/// </summary>
	public interface IValueFormatter
	{
		void Initialize();

		string Format(object value, string format);
	}
}
