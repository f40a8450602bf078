using System;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.UI
{
	/// <summary>
	/// Writes a widget's changed values to its device.
	/// </summary>
	public class WidgetAsyncIO : IAsyncIO
	{
		private readonly WidgetController _Controller;

		public WidgetAsyncIO(WidgetController controller)
		{
			_Controller = controller;
		}

		/// <summary>
		/// Writes the hot items through the device's asynchronous write.
		/// </summary>
		public void WriteHotItemsAsync(int transactionId, Action<WriteResponse> callback)
		{
			ItemValueCollection values = new ItemValueCollection();
			foreach (DataItem item in _Controller.HotItems)
			{
				values.Add(new ItemValue(item.Name, item.Value));
			}
			_Controller.Device.WriteAsync(new OperationContext(), values, callback);
		}
	}
}
