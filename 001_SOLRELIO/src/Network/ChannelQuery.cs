/*
 * Holds one channel request: its data, delays and completion result, with a fresh operation
 * context per query.
 */
using SOLRELIO.Common;

namespace SOLRELIO.Network
{
	public class ChannelQuery : IChannelQuery
	{
		public ChannelQuery()
		{
			Context = new OperationContext();
		}

		public OperationContext Context { get; set; }

		public object Data { get; set; }

		public int Delay { get; set; }

		public int RetryDelay { get; set; }

		public object AsyncResult { get; set; }
	}
}
