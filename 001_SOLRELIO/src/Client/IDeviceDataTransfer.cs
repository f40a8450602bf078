using SOLRELIO.Data;

namespace SOLRELIO.Client
{
	/// <summary>
	/// Copies items from one device to another, reporting progress through its events.
	/// </summary>
	public interface IDeviceDataTransfer
	{
		void Start();

		void Stop();

		void SetCollection(ItemValueCollection itemCollection);

		bool IsInProgress { get; }

		int GetItemsToTransfer();

		event DataTransferStartedDelegate DataTransferStarted;

		event DataTransferStatusDelegate DataTransferStatus;

		event DataTransferCompletedDelegate DataTransferCompleted;

		event DataTransferErrorDelegate DataTransferError;
	}
}
