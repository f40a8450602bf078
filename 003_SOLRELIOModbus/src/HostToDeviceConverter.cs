namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Base of the host-to-device converters: the data source they serve.
    /// </summary>
    public class HostToDeviceConverter
    {
        protected IModbusDataSource _DataSource;

        public HostToDeviceConverter(IModbusDataSource dataSource)
        {
            _DataSource = dataSource;
        }

        public virtual void Initialize()
        {
        }
    }
}
