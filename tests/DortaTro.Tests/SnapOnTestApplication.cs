/*
 * Stands up a SnapOn application for tests over a live connection to the simulated AMS OPC server.
 * Start runs InitializeDataSource and then BuildDevice. The first connects the channel, looks up
 * the device definition by the identity's vendor, type code and revision, configures the data
 * source and registers it in the container. The second takes that definition from the
 * _DeviceDefinition field and resolves the client device through the container, so the two calls
 * cannot swap order. Features stay unread until ReadFeatures is called.
 */
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;

namespace DortaTro.Tests
{
    /// <summary>
    /// A SnapOn application on the files 004 ships (in the test output folder), joined as the MV app
    /// (008) and the scheduler service (009) join it: the data source for the device's protocol
    /// over an AMSChannelMaster on the AMS OPC server of this machine, then the client device the
    /// device definition names, built by the container.
    /// </summary>
    internal class SnapOnTestApplication : SnapOnApplication
    {
        /// <summary>
        /// Path is the application's folder, handed to the base so package files resolve below it.
        /// </summary>
        public SnapOnTestApplication(AMSDeviceIdentity identity) : base(Path)
        {
            Identity = identity;
        }

        public AMSDeviceIdentity Identity { get; private set; }

        public AMSChannelMaster Channel { get; private set; }

        /// <summary>
        /// The cast throws if the container built a client device of another type.
        /// </summary>
        public SnapOnDevice SnapOnDevice { get { return (SnapOnDevice)Device; } }

        /// <summary>
        /// Connects and builds the device; the features are read on request (ReadFeatures).
        /// </summary>
        public static SnapOnTestApplication Start(AMSDeviceIdentity identity)
        {
            SnapOnTestApplication application = new SnapOnTestApplication(identity);
            application.InitializeDataSource();
            application.BuildDevice();
            return application;
        }

        public override void InitializeDataSource()
        {
            NamedProperties properties = new NamedProperties();
            IAMSDataSource dataSource;
            // Only the HART protocol gets the HART data source; any other device type gets the
            // Fieldbus one.
            if (Identity.DeviceType == AppConstants.HART_PROTOCOL)
            {
                properties["CONNECTION_TYPE"] = "dpi.SnapOn.Hart";
                dataSource = new AMSHartDataSource(properties, this);
            }
            else
            {
                properties["CONNECTION_TYPE"] = "dpi.SnapOn.Fieldbus";
                dataSource = new AMSDataSource(properties, this);
            }
            Channel = new AMSChannelMaster(Identity.AMSDeviceID);
            // A failed connect throws here, so a test stops before its first read.
            if (!Channel.Connect(Identity.PlantServer))
            {
                throw new InvalidOperationException("AMS OPC server not reached");
            }
            // The identity's numbers go in as decimal strings, for example 31, 8192 and 7 for the
            // simulated Fieldbus device.
            _DeviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition(Identity.VendorCode.ToString(),
                Identity.DeviceTypeCode.ToString(), Identity.SoftwareRevision.ToString(), Identity.DeviceType);
            // The CONNECTION_TYPE set above selects the data source entry within the definition.
            DataSourceDefinition dataSourceDefinition = _DeviceDefinition.GetDataSource(properties["CONNECTION_TYPE"]);
            // The data source is initialized twice: first with the definition, then, once its
            // configuration paths are set, with the connected channel.
            dataSource.Initialize(_DeviceDefinition);
            dataSource.ConfigurationPath = Package.GetFileAbsoultePath(dataSourceDefinition.ConfigurationPath);
            dataSource.DDConfigurationPath = Package.GetFileAbsoultePath(_DeviceDefinition.ClientDeviceDefinition.DeviceConfigurationPath);
            dataSource.Initialize(Channel);
            dataSource.Identity = Identity;
            DataSource = dataSource;
            Container.RegisterInstance<IDataSource>(DataSource);
        }

        public override bool BuildDevice()
        {
            Container.RegisterInstance<DeviceDefinition>(_DeviceDefinition);
            // The device type is loaded by the name the client definition gives and resolved
            // through the container, with the definition registered just before it.
            Container.RegisterTypeWithLifetimeManager(typeof(IDevice), TypeLoader.LoadType(_DeviceDefinition.ClientDeviceDefinition.Type));
            _Device = Container.Resolve<IDevice>();
            _Device.DeviceConfigurationPath = Package.GetFileAbsoultePath(_DeviceDefinition.UIDeviceDefinition.ConfigurationPath);
            _Device.FDADeviceConfigurationPath = Package.GetFileAbsoultePath(_DeviceDefinition.ClientDeviceDefinition.ConfigurationPath);
            _Device.Initialize();
            return true;
        }

        public override void ReadFeatures()
        {
            SnapOnDevice.ReadFeatures();
        }

        public override bool CheckDeviceValidity()
        {
            // Validity checks are not offered here; any call throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// No resource file is loaded.
        /// </summary>
        public override void LoadResourceFile()
        {
        }
    }
}
