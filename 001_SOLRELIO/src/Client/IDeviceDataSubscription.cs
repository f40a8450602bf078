using SOLRELIO.Data;

namespace SOLRELIO.Client
{
	public delegate void DeviceSubscriptionEventHandler(object sender, SubscriptionEvent eventArgs);

	/// <summary>
	/// A set of items read again and again, whose new values are reported.
	/// </summary>
	public interface IDeviceDataSubscription
	{
		bool ContainsItem(string name);

		void AddItem(Item item);

		void RemoveItem(string name);

		void Subscribe();

		event DeviceSubscriptionEventHandler DeviceSubscriptionEvent;
	}
}
