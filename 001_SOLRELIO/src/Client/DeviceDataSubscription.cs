using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.Client
{
	/// <summary>
	/// Items of a device read again and again once subscribed: Subscribe reads them at once, the
	/// device's subscription thread then reads them on; each read is reported with the items'
	/// results.
	/// </summary>
	public class DeviceDataSubscription : IDeviceDataSubscription
	{
		private IDevice _Device;
		private ItemCollection _Items = new ItemCollection();

		public DeviceDataSubscription(IDevice device, string name)
		{
			_Device = device;
			Name = name;
		}

		public string Name { get; private set; }

		public bool IsSubscribed { get; private set; }

		public event DeviceSubscriptionEventHandler DeviceSubscriptionEvent;

		public bool ContainsItem(string name)
		{
			lock (_Items)
			{
				return _Items.Any(item => item.Name == name);
			}
		}

		public void AddItem(Item item)
		{
			lock (_Items)
			{
				_Items.Add(item);
			}
		}

		public void RemoveItem(string name)
		{
			lock (_Items)
			{
				_Items.RemoveAll(item => item.Name == name);
			}
		}

		public void Subscribe()
		{
			IsSubscribed = true;
			Poll();
		}

		/// <summary>
		/// Reads the items and reports the results.
		/// </summary>
		public void Poll()
		{
			ItemCollection items = new ItemCollection();
			lock (_Items)
			{
				items.AddRange(_Items);
			}
			if (items.Count == 0)
			{
				return;
			}
			DiagnosticInfoCollection diagnosticInfos;
			ItemValueResultCollection results = _Device.ReadSync(new OperationContext(), items, out diagnosticInfos);
			if (results == null)
			{
				return;
			}
			DeviceSubscriptionEventHandler handler = DeviceSubscriptionEvent;
			if (handler != null)
			{
				handler(this, new SubscriptionEvent(new ReadResponse { ResultCollection = results }));
			}
		}
	}
}
