/*
 * Builds the data source and the device object for one device tag. The constructor records the
 * device type and tag. InitializeDataSource then picks a connection type and channel from that
 * protocol, resolves the device definition if needed, and registers a configured data source as
 * IDataSource. BuildDevice loads the language file, loads the client device type named in the
 * definition, maps IDevice to it and initializes the resolved instance. BuildDevice reads
 * _DeviceDefinition without resolving it, so it depends on that field being set first, as
 * InitializeDataSource does.
 */
using System;
using System.Reflection;
using SOLRELIO.Common;
using SOLRELIO.HART;
using SOLRELIO.Network;
using SOLRELIO.DortaTro;
using SOLRELIO.Util;
using Unity;

namespace MVScheduler
{
    public class MVSchedulerApplication : SnapOnApplication
    {
        public string Protocol { get; set; }
        public string DeviceTag { get; set; }
        protected AMSChannelMaster _Channel;
        public MVSchedulerApplication(DeviceIdentity deviceIdentity, string absPath) : base(absPath)
        {
            Protocol = deviceIdentity.DeviceType;
            DeviceTag = deviceIdentity.DeviceTag;
        }
        public override void InitializeDataSource()
        {
            NamedProperties dictConnectionParameters = new NamedProperties();
            // A missing device type defaults to "hart". Only the exact values "hart" and "ff" set
            // a connection type and create a channel; any other value sets neither.
            Protocol = Protocol ?? "hart";
            if (Protocol == "hart")
            {
                dictConnectionParameters["CONNECTION_TYPE"] = "dpi.SnapOn.Hart";
                _Channel = new AMSChannelMaster(DeviceTag);
            }
            else if (Protocol == "ff")
            {
                dictConnectionParameters["CONNECTION_TYPE"] = "dpi.Fieldbus";
                _Channel = new AMSChannelMaster(DeviceTag);
            }

            // Resolved from the container only when not already set.
            if (_DeviceDefinition == null)
            {
                _DeviceDefinition = this.Container.Resolve<DeviceDefinition>();
            }

            DataSourceDefinition dataSourcDefinition = _DeviceDefinition.GetDataSource(dictConnectionParameters["CONNECTION_TYPE"]);
            AMSHartDataSource dataSource = new AMSHartDataSource(dictConnectionParameters, this);

            DeviceRegistry.Configuration.GetDeviceInformation(_DeviceDefinition.VendorCode, _DeviceDefinition.DeviceTypeCode, _DeviceDefinition.DeviceType);
            dataSource.DataSourceDefinition = dataSourcDefinition;
            // The data source definition is attached before Initialize is called with the device
            // definition, and the configuration path is resolved through the package before
            // Initialize is called with the channel.
            dataSource.Initialize(_DeviceDefinition);

            dataSource.ConfigurationPath = _Package.GetFileAbsoultePath(dataSourcDefinition.ConfigurationPath);
            dataSource.Initialize(_Channel);
            dataSource.Identity.VendorCode = Convert.ToInt32(_DeviceDefinition.VendorCode);
            dataSource.Identity.VendorName = _DeviceDefinition.Vendor;
            dataSource.Identity.DeviceTypeCode = Convert.ToInt32(_DeviceDefinition.DeviceTypeCode);
            dataSource.Identity.Port = "PORT";
            dataSource.Identity.DeviceName = "123456bla";
            dataSource.Identity.DisplayName = "123456bla";

            // Registering the instance makes later IDataSource resolutions from the container
            // return this data source.
            DataSource = dataSource;
            Container.RegisterInstance<IDataSource>(DataSource);
        }

        public override bool BuildDevice()
        {
            bool retVal = false;
            // The language file path sits under the package, keyed by the language ID; a load
            // failure is only logged and building continues.
            string lang = _Package.GetFileAbsoultePath(string.Format("AppData\\Languages\\{0}\\Application.lang", _LanguageID));
            if (!_ResourceProvider.Load(lang))
            {
                SOLRELIO.Log.WriteErrorMessage(string.Format("MVSchedulerApplication::BuildDevice: Failed to load the resource file for the language ID {0}", _LanguageID));
            }

            string elementType = _DeviceDefinition.ClientDeviceDefinition.Type;
            string confiuptationPath = _DeviceDefinition.ClientDeviceDefinition.ConfigurationPath;
            Type objectType = null;
            Assembly assembly = null;
            // Loads the client device type by name; if no type comes back, it logs and returns
            // false without registering anything.
            TypeLoader.Load(elementType, out objectType, out assembly);
            if (objectType == null)
            {
                SOLRELIO.Log.WriteErrorMessage(string.Format("MVSchedulerApplication::BuildDevice: Failed to get the object type for {0}", elementType));
                return retVal;
            }

            Container.RegisterInstance<DeviceDefinition>(_DeviceDefinition);
            // The DeviceDefinition is registered first, so it is in the container before IDevice
            // is mapped to the loaded type and resolved.
            Container.RegisterTypeWithLifetimeManager(typeof(IDevice), objectType);
            _Device = Container.Resolve<IDevice>();
            if (_Device != null)
            {
                _Device.FDADeviceConfigurationPath = Package.GetFileAbsoultePath(confiuptationPath);
                _Device.Initialize();
                // Also registered under the definition's name; true is returned only on this path.
                Container.RegisterInstance<IDevice>(_DeviceDefinition.Name, _Device);
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// The cast assumes the device built by BuildDevice is a SnapOnDevice; any other type
        /// throws InvalidCastException.
        /// </summary>
        public override void ReadFeatures()
        {
            ((SnapOnDevice)_Device).ReadFeatures();
        }

        /// <summary>
        /// Always reports the device as valid.
        /// </summary>
        public override bool CheckDeviceValidity()
        {
            return true;
        }
        /// <summary>
        /// Does nothing; BuildDevice loads the language resources itself.
        /// </summary>
        public override void LoadResourceFile()
        {
        }
    }
}
