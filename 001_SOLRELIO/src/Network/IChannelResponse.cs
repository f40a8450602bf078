using SOLRELIO.Common;

namespace SOLRELIO.Network
{
	/// <summary>
	/// The answer to a channel query.
	/// </summary>
	public interface IChannelResponse
	{
		byte[] Data { get; set; }

		StatusCode StatusCode { get; set; }

		DiagnosticInfo DiagnosticInfo { get; set; }
	}
}
