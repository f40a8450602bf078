/*
 * A plain list of transfer items, passed to upload and download calls.
 */
using System.Collections.Generic;

namespace SOLRELIO.Client
{
	public class UploadDownloadItemCollection : List<UploadDownloadItem>
	{
	}
}
