using SOLRELIO.Common;

namespace SOLRELIO.Client
{
	/// <summary>
	/// The device a transfer writes to.
	/// </summary>
	public interface IDeviceDataUpload
	{
		StatusCode Write(UploadDownloadItemCollection items, out UploadDownloadResultItemCollection results, out DiagnosticInfoCollection diagnosticInfos);
	}
}
