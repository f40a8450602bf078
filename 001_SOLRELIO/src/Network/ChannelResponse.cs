/*
 * Carries a channel's answer; a new response reports Good until a status is set.
 */
using SOLRELIO.Common;

namespace SOLRELIO.Network
{
	public class ChannelResponse : IChannelResponse
	{
		public ChannelResponse()
		{
			StatusCode = StatusCode.Good;
		}

		public byte[] Data { get; set; }

		public StatusCode StatusCode { get; set; }

		public DiagnosticInfo DiagnosticInfo { get; set; }
	}
}
