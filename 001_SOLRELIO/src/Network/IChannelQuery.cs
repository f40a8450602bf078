using SOLRELIO.Common;

namespace SOLRELIO.Network
{
	/// <summary>
	/// A request to send on a channel: its bytes, context and timing.
	/// </summary>
	public interface IChannelQuery
	{
		OperationContext Context { get; set; }

		object Data { get; set; }

		/// <summary>
		/// Milliseconds to wait before the request is sent.
		/// </summary>
		int Delay { get; set; }

		/// <summary>
		/// Milliseconds to wait before a retry.
		/// </summary>
		int RetryDelay { get; set; }

		/// <summary>
		/// The result the channel completes for this query.
		/// </summary>
		object AsyncResult { get; set; }
	}
}
