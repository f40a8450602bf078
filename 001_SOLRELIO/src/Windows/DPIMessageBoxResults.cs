namespace SOLRELIO.Windows
{
	/// <summary>
	/// The button a DPIMessageBox was closed with; Close when it was closed otherwise.
	/// </summary>
	public enum DPIMessageBoxResults
	{
		Close,
		Ok,
		Yes,
		No,
		NO = No,
		Retry,
		Cancel
	}
}
