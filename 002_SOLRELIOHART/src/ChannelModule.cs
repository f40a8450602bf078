/*
 * Ninject module that binds IChannel to a channel type loaded from the definition's type name, and
 * binds the given connection properties as one constant instance.
 */
using System;

namespace SOLRELIO.HART
{
  using Common;
  using Data;
  using Network;
  using Util;
  using Ninject;
  using Ninject.Modules;

  public class ChannelModule : NinjectModule
  {
    private ChannelDefinition _ChannelDefinition;
    private NamedProperties _ConnectionProperties;

    public ChannelModule(ChannelDefinition channelDefinition, NamedProperties connectionProperties)
    {
      Guard.ArgumentNotNull(channelDefinition, "channelDefinition");
      // Both arguments are checked before they are stored, so Load never binds a null definition
      // or null properties.
      Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");

      _ChannelDefinition = channelDefinition;
      _ConnectionProperties = connectionProperties;
    }

    public override void Load()
    {
      Type type = TypeLoader.LoadType(_ChannelDefinition.Type);
      Bind<IChannel>().To(type);
      Bind<NamedProperties>().ToConstant(_ConnectionProperties);
    }
  }
}
