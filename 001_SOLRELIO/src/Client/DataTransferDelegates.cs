/*
 * Delegate types for the start, per-item progress, completion and error events of a device data
 * transfer.
 */
using System;

namespace SOLRELIO.Client
{
	public delegate void DataTransferStartedDelegate(EventArgs e);

	public delegate void DataTransferStatusDelegate(TransferEventArgs e);

	public delegate void DataTransferCompletedDelegate(EventArgs e);

	public delegate void DataTransferErrorDelegate(Exception exception, string message, EventArgs e);
}
