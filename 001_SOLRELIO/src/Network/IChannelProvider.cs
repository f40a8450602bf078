using SOLRELIO.Common;
using SOLRELIO.Core;

namespace SOLRELIO.Network
{
	/// <summary>
	/// Gives the channel for connection properties, creating it or sharing one already open.
	/// </summary>
	public interface IChannelProvider
	{
		IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties, IDPIApplication solrelioApplication, out DiagnosticInfo diagnosticInfo);
	}
}
