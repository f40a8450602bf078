/*
 * A plain list of per-item transfer results that upload and download calls fill.
 */
using System.Collections.Generic;

namespace SOLRELIO.Client
{
	public class UploadDownloadResultItemCollection : List<UploadDownloadResultItem>
	{
	}
}
