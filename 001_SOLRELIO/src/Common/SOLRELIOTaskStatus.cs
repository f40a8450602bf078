namespace SOLRELIO.Common
{
	/// <summary>
	/// The state of a task. The order is that of the service contract's task status.
	/// </summary>
	public enum SOLRELIOTaskStatus
	{
		NotExist,
		None = NotExist,
		Pending,
		InProgress,
		Stoped,
		Completed,
		Paused,
		Aborted
	}
}
