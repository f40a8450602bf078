namespace SOLRELIO.Controls
{
	/// <summary>
	/// The state of the last input or output of a control's value.
	/// </summary>
	public enum IOStatus
	{
		Success,
		Failed
	}
}
