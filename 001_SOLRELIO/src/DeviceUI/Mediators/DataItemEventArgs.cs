using System;
using SOLRELIO.Data;

namespace SOLRELIO.DeviceUI.Mediators
{
	/// <summary>
	/// The data item whose value changed.
	/// </summary>
	public class DataItemEventArgs : EventArgs
	{
		public DataItemEventArgs(DataItem item)
		{
			Item = item;
		}

		public DataItem Item { get; private set; }
	}
}
