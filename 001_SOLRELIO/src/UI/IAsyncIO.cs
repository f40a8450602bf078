using System;
using SOLRELIO.Data;

namespace SOLRELIO.UI
{
	/// <summary>
	/// Asynchronous device input and output of a widget.
	/// </summary>
	public interface IAsyncIO
	{
		/// <summary>
		/// Writes the values the user changed; the callback gets the device's answer.
		/// </summary>
		void WriteHotItemsAsync(int transactionId, Action<WriteResponse> callback);
	}
}
