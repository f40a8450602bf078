/*
 * Returns a Modbus channel for a set of connection properties. If the identity key is already in
 * the ObjectRegistry, that channel is reused. Otherwise the configured channel type is loaded,
 * initialized, named by the key and connected.
 */
using System;
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    public class ModbusChannelProvider : IChannelProvider
    {
        public IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties,
          IDPIApplication solrelioApplication, out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = null;
            ChannelIdentity identity = new ModbusChannelIdentity(connectionProperties);
            if (connectionProperties.ContainsKey("CONNECTION_TYPE"))
            {
                string connection_type = connectionProperties["CONNECTION_TYPE"];
                // This is a case-sensitive substring test, so any CONNECTION_TYPE containing "tcp"
                // gets a TCP identity key.
                if (connection_type.Contains("tcp"))
                {
                    identity = new ModbusTCPChannelIdentity(connectionProperties);
                }
            }
            IChannel channel = ObjectRegistry.GetComponent(identity.UniqueKey, typeof(IChannel)) as IChannel;
            ChannelDefinition channelDefinition = solrelioApplication.DeviceRegistry.Configuration.GetChannelDefinition(
                connectionProperties.GetFailSafeString("CONNECTION_TYPE"));
            if (channel == null)
            {
                Type objType = TypeLoader.LoadType(channelDefinition.Type);
                channel = Activator.CreateInstance(objType) as IChannel;
                channel.Initialize(connectionProperties);
                channel.Name = identity.UniqueKey;
                StatusCode status = channel.Connect(out diagnosticInfo);
                if(StatusCode.IsError(status))
                {
                    // A failed connect returns null and registers nothing. The reason reaches the
                    // caller through the diagnosticInfo from Connect.
                    return null;
                }
                string connection_type = connectionProperties["CONNECTION_TYPE"];
                // Only non-TCP channels are registered, so for TCP a later call with the same key
                // does not find this channel here and builds another.
                if (!connection_type.Contains("tcp"))
                {
                ObjectRegistry.RegisterComponentInstance(identity.UniqueKey, typeof(IChannel), channel);
                }
            }
            return channel;
        }
    }
}
