using System;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Util;

namespace SOLRELIO.Network
{
	/// <summary>
	/// Channels and device finders for connection properties, by the ChannelDefinition of their
	/// CONNECTION_TYPE in the device registry. A definition with a provider hands the channel to
	/// that IChannelProvider; otherwise the channel class (Type) is created, initialized and
	/// connected once per connection type and port, and shared.
	/// </summary>
	public static class ChannelFactory
	{
		public static IChannel GetChannel(OperationContext context, NamedProperties connectionProperties, IDPIApplication solrelioApplication, out DiagnosticInfo diagnosticInfo)
		{
			Guard.ArgumentNotNull(connectionProperties, "connectionProperties");
			Guard.ArgumentNotNull(solrelioApplication, "solrelioApplication");
			string connectionType = connectionProperties.GetFailSafeString("CONNECTION_TYPE");
			ChannelDefinition channelDefinition = solrelioApplication.DeviceRegistry.Configuration.GetChannelDefinition(connectionType);
			if (channelDefinition == null)
			{
				diagnosticInfo = new DiagnosticInfo(StatusCode.BadCode) { AdditionalInfo = "No channel defined for " + connectionType };
				return null;
			}

			if (!string.IsNullOrEmpty(channelDefinition.Provider))
			{
				IChannelProvider provider = (IChannelProvider)Activator.CreateInstance(TypeLoader.LoadType(channelDefinition.Provider));
				return provider.GetOrCreateChannel(context, connectionProperties, solrelioApplication, out diagnosticInfo);
			}

			string key = connectionType + "." + connectionProperties.GetFailSafeString("PORT");
			IChannel channel = ObjectRegistry.GetComponent(key, typeof(IChannel)) as IChannel;
			diagnosticInfo = new DiagnosticInfo();
			if (channel == null)
			{
				channel = (IChannel)Activator.CreateInstance(TypeLoader.LoadType(channelDefinition.Type));
				channel.Initialize(connectionProperties);
				channel.Name = key;
				StatusCode status = channel.Connect(out diagnosticInfo);
				if (StatusCode.IsError(status))
				{
					return null;
				}
				ObjectRegistry.RegisterComponentInstance(key, typeof(IChannel), channel);
			}
			return channel;
		}

		/// <summary>
		/// A new device finder of the DeviceFinder class the channel definition names, built with
		/// the application.
		/// </summary>
		public static IDeviceFinder GetDeviceFinder(NamedProperties connectionProperties, IDPIApplication solrelioApplication)
		{
			Guard.ArgumentNotNull(connectionProperties, "connectionProperties");
			string connectionType = connectionProperties.GetFailSafeString("CONNECTION_TYPE");
			ChannelDefinition channelDefinition = solrelioApplication.DeviceRegistry.Configuration.GetChannelDefinition(connectionType);
			if (channelDefinition == null || string.IsNullOrEmpty(channelDefinition.DeviceFinder))
			{
				throw new InvalidOperationException("No device finder defined for " + connectionType);
			}
			return (IDeviceFinder)Activator.CreateInstance(TypeLoader.LoadType(channelDefinition.DeviceFinder), solrelioApplication);
		}
	}
}
