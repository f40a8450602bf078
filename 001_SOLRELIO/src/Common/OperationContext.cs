using System;

namespace SOLRELIO.Common
{
	/// <summary>
	/// Per-call context of a read or write: priority and retry count.
	/// </summary>
	public class OperationContext
	{
		public OperationContext()
		{
			SessionID = Guid.NewGuid();
			NumberOfRetry = 3;
		}

		public Guid SessionID { get; set; }

		public int Priority { get; set; }

		public int NumberOfRetry { get; set; }
	}
}
