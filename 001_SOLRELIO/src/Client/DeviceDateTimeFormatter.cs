namespace SOLRELIO.Client
{
	/// <summary>
	/// Turns the bytes of a device date (day, month, year - 1900) into date parts.
	/// </summary>
	public class DeviceDateTimeFormatter
	{
		public int DayFormatter(byte day)
		{
			return day;
		}

		public int MonthFormatter(byte month)
		{
			return month;
		}

		public int YearFormatter(byte year)
		{
			return 1900 + year;
		}
	}
}
