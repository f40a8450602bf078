/*
 * Builds the service's device from the definition held by the network data source and counts its
 * users. BuildDevice loads the client device type by name, registers the definition and that type
 * in the container, then resolves the device. It points the device at the UI and client
 * configuration files and initializes it. Finally it registers the device under the definition's
 * name. AddReference and RemoveReference share one counter, and the application disposes itself
 * once the count drops to zero or below.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using System.Net.Sockets;
using SOLRELIO.Util;
using System.ServiceModel;
using System.Reflection;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro.Service
{
    internal class SOLRELIOServiceApplication : SOLRELIOApplication
    {
        private int _ReferenceCount;
        public int ReferenceCount
        {
            get
            {
                return _ReferenceCount;
            }
        }

        public string AMSDeviceTag { get; set; }

        /// <summary>
        /// Returns false when the client type cannot be loaded or the container resolves no device,
        /// and true only after the device is initialized and registered.
        /// </summary>
        public override bool BuildDevice()
        {
            // The device definition is the one Connect matched and initialized the data source with.
            var deviceDef = (DataSource as SOLRELIO.Network.DataSource).DeviceDefinition;
            var result = false;
            var uiDeviceType = deviceDef.UIDeviceDefinition.Type;
            var uiConfigPath = deviceDef.UIDeviceDefinition.ConfigurationPath;
            var clientDeviceType = deviceDef.ClientDeviceDefinition.Type;
            var clientConfigPath = deviceDef.ClientDeviceDefinition.ConfigurationPath;


            Type clientObjType = null;
            Assembly clientAssembly = null;

            TypeLoader.Load(clientDeviceType, out clientObjType, out clientAssembly);

            //For UI Application not base Type so only handle verification client
            if (clientObjType == null)
            {
                Log.WriteErrorMessage(String.Format("MeterVerificationApplication::BuildDevice: Failed to get the object type for {0}", clientDeviceType));
                return result;
            }

            // The definition is registered before Resolve, so the resolved device type can take it
            // as a dependency.
            Container.RegisterInstance<DeviceDefinition>(deviceDef);

            Container.RegisterTypeWithLifetimeManager(typeof(IDevice), clientObjType);

            _Device = Container.Resolve<IDevice>();

            if (_Device != null)
            {
                // Both configuration paths must be set before Initialize, which runs on the next
                // lines.
                _Device.DeviceConfigurationPath = Package.GetFileAbsoultePath(uiConfigPath);
                _Device.FDADeviceConfigurationPath = Package.GetFileAbsoultePath(clientConfigPath);
                _Device.Initialize();

                // The named registration happens only after Initialize, so only a ready device can
                // be looked up by name.
                Container.RegisterInstance<IDevice>(deviceDef.Name, _Device);
                result = true;
            }
            return result;
        }
        public SOLRELIOServiceApplication(string absolutePath, int languageID = 1033)
            : base(absolutePath, languageID)
        {
            _ReferenceCount = 0;
        }

        public void AddReference()
        {
            _ReferenceCount++;
        }

        public void RemoveReference()
        {
            _ReferenceCount--;

            // Because the test is "<= 0", a release without a matching AddReference still
            // disposes, taking the count from 0 to -1.
            if (_ReferenceCount <= 0)
            {
                Dispose(true);
            }
        }
    }
}
