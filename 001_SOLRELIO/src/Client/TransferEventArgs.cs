using System;
using SOLRELIO.Common;

namespace SOLRELIO.Client
{
	/// <summary>
	/// Progress of a transfer after one item.
	/// </summary>
	public class TransferEventArgs : EventArgs
	{
		public TransferEventArgs(string itemName, StatusCode statusCode, DateTime remainingTime, DateTime elapsedTime, int progress)
		{
			ItemName = itemName;
			StatusCode = statusCode;
			RemainingTime = remainingTime;
			ElapsedTime = elapsedTime;
			Progress = progress;
		}

		public string ItemName { get; private set; }

		public StatusCode StatusCode { get; private set; }

		public DateTime RemainingTime { get; private set; }

		public DateTime ElapsedTime { get; private set; }

		/// <summary>
		/// Percent of the items done.
		/// </summary>
		public int Progress { get; private set; }
	}
}
