using System;
using System.Threading;

namespace SOLRELIO.Network
{
	/// <summary>
	/// The pending answer of a channel query; its Response exists from the start and is filled
	/// by the channel, which then sets IsCompleted.
	/// </summary>
	public class AsyncQueryResult : IAsyncResult
	{
		private ManualResetEvent _CompletedEvent = new ManualResetEvent(false);
		private volatile bool _IsCompleted;
		private IChannelResponse _Response = new ChannelResponse();

		public IChannelResponse Response
		{
			get { return _Response; }
		}

		public int RetryCount { get; set; }

		public bool IsCompleted
		{
			get { return _IsCompleted; }
			set
			{
				_IsCompleted = value;
				if (value)
				{
					_CompletedEvent.Set();
				}
				else
				{
					_CompletedEvent.Reset();
				}
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get { return _CompletedEvent; }
		}

		public object AsyncState { get; set; }

		public bool CompletedSynchronously
		{
			get { return false; }
		}
	}
}
