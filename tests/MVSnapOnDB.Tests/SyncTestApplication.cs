/*
 * Builds a SnapOnApplication for one AMS device identity without the normal launch. Start runs
 * InitializeDataSource, BuildDevice and ReadFeatures in that order. BuildDevice resolves the
 * device from the container only after the data source has been registered there, and features are
 * read from the built device. The identity supplies the channel path, the plant server and the
 * registry keys that pick the device definition, which InitializeDataSource keeps in
 * _DeviceDefinition for BuildDevice.
 */
using System;
using System.IO;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace MVSnapOnDB.Tests
{
    /// <summary>
    /// A SnapOn application joined as the MV app (008) joins it, for a Fieldbus transmitter on the
    /// simulated AMS OPC server of this machine: the data source over an AMSChannelMaster, then the
    /// client device the device registry names, built by the container. Its device, DD and FDA
    /// configurations are the files 004 ships plus the meter verification items (Devices/MVSync*.xml).
    /// </summary>
    internal class SyncTestApplication : SnapOnApplication
    {
        private readonly AMSDeviceIdentity _Identity;

        /// <summary>
        /// Path here is the application folder property passed to the base class; it is also the
        /// root under which MVFile finds the Devices folder.
        /// </summary>
        private SyncTestApplication(AMSDeviceIdentity identity) : base(Path)
        {
            _Identity = identity;
        }

        public SnapOnDevice SnapOnDevice { get { return (SnapOnDevice)Device; } }

        public static SyncTestApplication Start(AMSDeviceIdentity identity)
        {
            SyncTestApplication application = new SyncTestApplication(identity);
            application.InitializeDataSource();
            application.BuildDevice();
            application.ReadFeatures();
            return application;
        }

        private static string MVFile(string name)
        {
            // System.IO is written out in full because Path inside this class names the
            // application folder property, not the file-path helper.
            return System.IO.Path.Combine(Path, "Devices", name);
        }

        public override void InitializeDataSource()
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTION_TYPE"] = "dpi.SnapOn.Fieldbus";
            AMSDataSource dataSource = new AMSDataSource(properties, this);
            AMSChannelMaster channel = new AMSChannelMaster(_Identity.AMSDeviceID);
            // A failed connection ends Start with an exception instead of building a device with
            // no channel behind it.
            if (!channel.Connect(_Identity.PlantServer))
            {
                throw new InvalidOperationException("AMS OPC server not reached");
            }
            // The definition is looked up by vendor code, type code and software revision, each
            // turned into a string, plus the protocol.
            _DeviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition(_Identity.VendorCode.ToString(),
                _Identity.DeviceTypeCode.ToString(), _Identity.SoftwareRevision.ToString(), _Identity.DeviceType);
            dataSource.Initialize(_DeviceDefinition);
            // Both configuration paths point at the same MVSyncDD.xml file. They are set between
            // the two Initialize calls, after the definition is applied and before the channel is.
            dataSource.ConfigurationPath = MVFile("MVSyncDD.xml");
            dataSource.DDConfigurationPath = MVFile("MVSyncDD.xml");
            dataSource.Initialize(channel);
            dataSource.Identity = _Identity;
            DataSource = dataSource;
            // Registering the instance lets later Resolve calls on the container supply this data
            // source.
            Container.RegisterInstance<IDataSource>(DataSource);
        }

        public override bool BuildDevice()
        {
            Container.RegisterInstance<DeviceDefinition>(_DeviceDefinition);
            // The concrete device class is loaded by the type name the definition gives. If that
            // class is not a SnapOnDevice, the SnapOnDevice property throws InvalidCastException.
            Container.RegisterTypeWithLifetimeManager(typeof(IDevice), TypeLoader.LoadType(_DeviceDefinition.ClientDeviceDefinition.Type));
            _Device = Container.Resolve<IDevice>();
            // The configuration paths are set after Resolve and before Initialize, pointing the
            // device at the meter verification files.
            _Device.DeviceConfigurationPath = MVFile("MVSyncDevice.xml");
            _Device.FDADeviceConfigurationPath = MVFile("MVSyncFDA.xml");
            _Device.Initialize();
            return true;
        }

        public override void ReadFeatures()
        {
            SnapOnDevice.ReadFeatures();
        }

        public override bool CheckDeviceValidity()
        {
            throw new NotSupportedException();
        }

        public override void LoadResourceFile()
        {
        }
    }
}
