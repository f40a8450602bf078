/*
 * Connects to a Modbus device described by connection properties and builds the data source that
 * later reads and writes use. Initialize stores the properties that Connect depends on; Connect
 * clears IsConnected and calls ConnectDevice. ConnectDevice resolves the device and its data
 * source definition from the application's device registry, opens a channel to check the link,
 * creates the configured ModbusDataSource type by reflection, configures it, and then passes the
 * connector to any DeviceSetup. IsConnected becomes true only at the very end, so every early
 * return leaves the connector disconnected with a Bad diagnostic.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Modbus Property Connector.
    /// </summary>
    public class ModbusDataSourceConnector : DataSourceConnectorBase, IDataSourceConnector
    {
        public ModbusDataSourceConnector(IDPIApplication dpiApplication)
            : base(dpiApplication)
        {
        }

        /// <summary>
        /// Stores the connection properties.
        /// </summary>
        /// <returns>StatusCode of the initialization.</returns>
        public StatusCode Initialize(NamedProperties connectionProperties)
        {
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionPropertiesss");
            this._IsInProgress = true;
            this._TimeRemaining = 10000;
            this.ConnectionProperties = connectionProperties;
            return StatusCode.Good;
        }

        public DiagnosticInfo Connect()
        {
            this.IsConnected = false;
            this._IsInProgress = true;
            this._TimeRemaining = 10;
            return this.ConnectDevice();
        }

        public virtual DiagnosticInfo ConnectDevice()
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };

            // _DiagnosticInfoCollection is emptied at the start of each attempt; only a channel
            // failure adds to it.
            this._DiagnosticInfoCollection.Clear();

            DeviceIdentity deviceIdentity = new DeviceIdentity(this.ConnectionProperties);
            if (deviceIdentity == null)
            {
                Log.Error("DeviceIdentity is Null");
                return diagnosticInfo;
            }

            // If the registry has no definition for this identity, the call returns Bad before any
            // channel is opened.
            DeviceDefinition deviceDefinition = this.DPIApplication.DeviceRegistry.Configuration.GetDeviceDefinition(deviceIdentity);

            if(deviceDefinition == null)
            {
                Log.Error(string.Format("Failed to get DeviceDefinition for the device at the address {0}",deviceIdentity.Address));
                return diagnosticInfo;
            }

            // From here on, diagnosticInfo is the object GetChannel returned: a channel failure
            // hands it back, and each later failure returns a new Bad diagnostic.
            IChannel channelObj = ChannelFactory.GetChannel(new OperationContext(), this.ConnectionProperties, this.DPIApplication, out diagnosticInfo);

            if (channelObj == null)
            {
                this._DiagnosticInfoCollection.Add(diagnosticInfo);
                Log.Error(string.Format("Failed to Initialize the channel for the device {0}. ", deviceIdentity.DeviceModel));
                return diagnosticInfo;
            }

            // The data source definition is picked by the identity's ConnectionType.
            var dataSourceDefinition = deviceDefinition.GetDataSource(deviceIdentity.ConnectionType);

            if (dataSourceDefinition == null)
            {
                Log.Error(string.Format("Failed to Initialize DataSourceDefinition for the device {0}.", deviceIdentity.DeviceModel));
                return new DiagnosticInfo { StatusCode = StatusCode.Bad };
            }

            IModbusDeviceConfiguration modbusConfiguration = new ModbusDeviceConfiguration(dataSourceDefinition.ConfigurationPath);

            if (modbusConfiguration == null)
            {
                Log.Error(string.Format("Failed to get ModbusDeviceConfiguration for the device {0}.", deviceIdentity.DeviceModel));
                return new DiagnosticInfo { StatusCode = StatusCode.Bad };
            }

            // dataSourceDefinition.Type names the class to create. That class needs a public
            // constructor that takes only the application, and a created object that is not a
            // ModbusDataSource becomes null through the as cast.
            Type type = TypeLoader.LoadType(dataSourceDefinition.Type);

            ModbusDataSource modbusDataSource = Activator.CreateInstance(type,this.DPIApplication) as ModbusDataSource;

            if (modbusDataSource == null)
            {
                Log.Error(string.Format("Failed to initialize ModbusDataSource for the device {0}.", deviceIdentity.DeviceModel));
                return new DiagnosticInfo { StatusCode = StatusCode.Bad };
            }

            // Identity, ConfigurationPath and ConnectionProperties are all assigned before
            // Initialize runs, and Channel is compared only after it.
            modbusDataSource.Identity = deviceIdentity;

            modbusDataSource.ConfigurationPath = dataSourceDefinition.ConfigurationPath;

            modbusDataSource.ConnectionProperties = this.ConnectionProperties;

            modbusDataSource.Initialize();
            // The channel taken only to test the connection is given back unless the data source
            // shares it.
            if (channelObj != modbusDataSource.Channel) channelObj.ReleaseChannel(modbusDataSource);

            // The read, write and retry delays come from the data source definition and are set
            // after Initialize.
            modbusDataSource.ReadDelay = dataSourceDefinition.ReadDelay;

            modbusDataSource.WriteDelay = dataSourceDefinition.WriteDelay;

            modbusDataSource.RetryDelay = dataSourceDefinition.RetryDelay;

            this.DataSource = modbusDataSource;
            // ConnectedDeviceString is the identity turned into text by NamedProperties.ToString.
            this.ConnectedDeviceString = NamedProperties.ToString(this.DataSource.Identity);
            this.Identity = this.DataSource.Identity;
            
            // DeviceSetup runs with DataSource and Identity already set but with IsConnected still
            // false.
            if (this.DeviceSetup != null)
            {
               this.DeviceSetup.SetupDevice(this);
            }

            this.IsConnected = true;

            // On success the diagnostic object from GetChannel is reused with its status forced to
            // Good; if GetChannel gave none, a new one is made.
            if (diagnosticInfo == null)
            {
                diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Good };
            }
            
            diagnosticInfo.StatusCode = StatusCode.Good;
            return diagnosticInfo;
        }

        /// <summary>
        /// The explicit IDataSourceConnector members below only forward to the inherited members of
        /// the same name, including the setters of SessionID and DeviceSetup.
        /// </summary>
        bool IDataSourceConnector.IsConnected
        {
            get { return this.IsConnected; }
        }

        int IDataSourceConnector.MaxTime
        {
            get { return this.MaxTime; }
        }

        string IDataSourceConnector.ConnectedDeviceString
        {
            get { return base.ConnectedDeviceString; }
        }

        NamedProperties IDataSourceConnector.ConnectionProperties
        {
            get { return base.ConnectionProperties; }
        }

        IDataSource IDataSourceConnector.DataSource
        {
            get { return base.DataSource; }
        }

        DiagnosticInfo IDataSourceConnector.DiagnosticInfo
        {
            get { return base.DiagnosticInfo; }
        }

        DeviceIdentity IDataSourceConnector.Identity
        {
            get { return base.Identity; }
        }

        object IDataSourceConnector.SessionID
        {
            get
            {
                return base.SessionID;
            }
            set
            {
                base.SessionID = value;
            }
        }

        IDeviceSetup IDataSourceConnector.DeviceSetup
        {
            get
            {
                return base.DeviceSetup;
            }
            set
            {
                base.DeviceSetup = value;
            }
        }
    }
}
