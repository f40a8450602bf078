using System;
using AMS.OPCServer;
using MeterVerification;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace MeterVerification.Tests
{
    /// <summary>
    /// The MV application over a Fieldbus transmitter of the simulated AMS OPC server, built from the
    /// registry and device XML 008 ships. InitializeDataSource takes the steps of 008's (the AMS channel,
    /// the registry's definition, the data source's configurations), since 008's own holds WPF message
    /// boxes that Mono cannot compile; BuildDevice and ReadFeatures are 008's.
    /// </summary>
    internal class MeterVerificationSession : MeterVerificationApplication
    {
        private MeterVerificationSession(AMSDeviceIdentity identity) : base(identity, Path)
        {
        }

        public SnapOnDevice SnapOnDevice { get { return (SnapOnDevice)Device; } }

        /// <summary>
        /// A 2700 Fieldbus transmitter (revision 7, no licence key) on the simulated server.
        /// </summary>
        public static MeterVerificationSession Start(string id, out SimulatedDevice simulated)
        {
            simulated = OpcServerSimulator.Instance.AddFieldbusDevice("/DeviceId/" + id, "FT-" + id, "FFNetwork" + id);
            simulated.SetValue("TB/DEVICE_TYPE", 8192);
            simulated.SetValue("TB/SW_REV", 7);
            simulated.SetValue("TB/SENSOR_SN", 1234567);
            simulated.SetValue("TB/FEATURE_KEY", 0);
            simulated.SetValue("TB/CORE_SW_REV", 3.0f);
            simulated.SetValue("TB/GSV_ENABLE", false);
            MeterVerificationSession session = new MeterVerificationSession(new AMSDeviceIdentity
            {
                AMSDeviceID = "/DeviceId/" + id + "/BLOCK/",
                AMSTag = "FT-" + id,
                PlantServer = "localhost",
                DeviceType = "ff",
                VendorCode = 31,
                DeviceTypeCode = 8192,
                SoftwareRevision = 7,
                // As the validity check reads them from the device.
                DeviceID = "CP-" + id,
                SensorSerialNumber = "1234567"
            });
            session.LoadResourceFile();
            session.InitializeDataSource();
            session.BuildDevice();
            session.ReadFeatures();
            return session;
        }

        public override void InitializeDataSource()
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTION_TYPE"] = "dpi.SnapOn.Fieldbus";
            AMSDataSource dataSource = new AMSDataSource(properties, this);
            _Channel = new AMSChannelMaster(_Identity.AMSDeviceID);
            if (!_Channel.Connect(_Identity.PlantServer))
            {
                throw new InvalidOperationException("AMS OPC server not reached");
            }
            _DeviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition(_Identity.VendorCode.ToString(),
                _Identity.DeviceTypeCode.ToString(), _Identity.SoftwareRevision.ToString(), _Identity.DeviceType);
            dataSource.Initialize(_DeviceDefinition);
            dataSource.ConfigurationPath = _Package.GetFileAbsoultePath(_DeviceDefinition.GetDataSource("dpi.SnapOn.Fieldbus").ConfigurationPath);
            dataSource.DDConfigurationPath = _Package.GetFileAbsoultePath(_DeviceDefinition.ClientDeviceDefinition.DeviceConfigurationPath);
            dataSource.Initialize(_Channel);
            _Identity.DeviceName = ResourceProvider.GetString(_DeviceDefinition.Label);
            dataSource.Identity = _Identity;
            DataSource = dataSource;
            Container.RegisterInstance<IDataSource>(DataSource);
        }
    }
}
