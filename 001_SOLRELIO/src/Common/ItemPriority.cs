namespace SOLRELIO.Common
{
	/// <summary>
	/// Priorities of OperationContext.Priority.
	/// </summary>
	public static class ItemPriority
	{
		public const int Normal = 0;
		public const int Command = 1;
	}
}
