namespace SOLRELIO.Windows
{
	/// <summary>
	/// The buttons a DPIMessageBox shows.
	/// </summary>
	public enum DPIMessageBoxButtons
	{
		OK,
		Ok = OK,
		YesNo,
		RetryCancel
	}
}
