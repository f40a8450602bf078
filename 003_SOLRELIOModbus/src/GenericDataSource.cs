/*
 * A ModbusDataSource that adds no behaviour. Its one-argument constructor fits the
 * Activator.CreateInstance call in ModbusDataSourceConnector.ConnectDevice when the configured
 * type names this class.
 */
namespace SOLRELIO.Modbus
{
    using SOLRELIO.Core;
    using SOLRELIO.Common;

    public class GenericDataSource : ModbusDataSource
    {
        public GenericDataSource(IDPIApplication dpiApplication)
        : base(dpiApplication)
        {
        }
        
        public GenericDataSource(NamedProperties connectionProperties, IDPIApplication dpiApplication)
         : base(connectionProperties, dpiApplication)
        {
        }
    }
}
