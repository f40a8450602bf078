/*
 * Data source contract that also carries a DD configuration, two configuration paths and
 * channel-based initialization.
 */
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    public interface IAMSDataSource : IDataSource
    {
        DDConfiguration DDConfiguration { get; set; }
        string ConfigurationPath { get; set; }
        string DDConfigurationPath { get; set; }
        void Initialize(IChannel channelMaster);
    }
}
