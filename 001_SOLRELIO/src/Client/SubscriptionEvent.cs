using System;
using SOLRELIO.Data;

namespace SOLRELIO.Client
{
	/// <summary>
	/// New values of the items of a subscription.
	/// </summary>
	public class SubscriptionEvent : EventArgs
	{
		public SubscriptionEvent(ReadResponse response)
		{
			Response = response;
		}

		public ReadResponse Response { get; private set; }
	}
}
