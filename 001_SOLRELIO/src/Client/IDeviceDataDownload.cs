using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.Client
{
	/// <summary>
	/// The device a transfer reads from.
	/// </summary>
	public interface IDeviceDataDownload
	{
		IDevice Device { get; }

		StatusCode Read(UploadDownloadItemCollection items, out UploadDownloadResultItemCollection results, out DiagnosticInfoCollection diagnosticInfos);
	}
}
