/*
 * Connects to a HART device. Initialize or Connect stores the connection properties and a
 * countdown, and ConnectDevice then does the work. It runs a device finder, takes the first device
 * found, looks up its device definition and opens a channel. It then builds and initializes a data
 * source whose type is loaded by name from that definition. The connector's state (IsConnected,
 * _IsInProgress, _TimeRemaining, DataSource, Identity) lives in the base class, and every exit
 * from ConnectDevice clears _IsInProgress. ConnectDevice reads and writes ConnectionProperties, so
 * the properties set by Initialize have to be in place before Connect runs.
 */
using System;

using SOLRELIO.Core;
using SOLRELIO.Common;
using SOLRELIO.Client;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System.Threading;


namespace SOLRELIO.HART
{
    public class HartDataSourceConnector : DataSourceConnectorBase, IDataSourceConnector
    {
        public HartDataSourceConnector(IDPIApplication solrelioApplication)
            : base(solrelioApplication)
        {
        }

        #region IDataSourceConnector Members
        /// <summary>
        /// These explicit interface members only forward to the base class, so a caller sees the
        /// same values through IDataSourceConnector as through the class itself.
        /// </summary>
        bool IDataSourceConnector.IsConnected
        {
            get { return base.IsConnected; }
        }

        int IDataSourceConnector.MaxTime
        {
            get { return base.MaxTime; }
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
            get { return base.SessionID; }
            set { base.SessionID = value; }
        }

        IDeviceSetup IDataSourceConnector.DeviceSetup
        {
            get { return base.DeviceSetup; }
            set { base.DeviceSetup = value; }
        }
        #endregion

        public StatusCode Initialize(NamedProperties connectionProperties)
        {
            // Rejects a null or empty property set; the countdown of 14 * 1000 set here is
            // replaced by 13000 when Connect runs.
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionPropertiesss");
            _IsInProgress = true;
            _TimeRemaining = 14 * 1000;
            this.ConnectionProperties = connectionProperties;

            return StatusCode.Good;
        }



        public DiagnosticInfo Connect()
        {
            // The connected flag is cleared before the attempt, so a ConnectDevice that returns
            // early leaves the connector reported as disconnected.
            base.IsConnected = false;
            base._IsInProgress = true;
            base._TimeRemaining = 13000;
            return ConnectDevice();
        }

        protected void DecreaseTimeRemaining(int time)
        {
            // Lowers the countdown by time and clamps it at zero: from 2, a decrease of 3 gives
            // -1, which becomes 0.
            _TimeRemaining -= time;
            if (!(_TimeRemaining > -1)) _TimeRemaining = 0;
        }

        public DiagnosticInfo ConnectDevice()
        {
            DiagnosticInfo diag = new DiagnosticInfo() { StatusCode = StatusCode.Good };
            IDeviceFinder dvFinder = null;
            // ADDRESS_SET goes to the device finder with the other properties: a DEVICE_TAG sets
            // it to the range 0-15, and an ADDRESS, checked second, replaces it, so when both keys
            // exist the ADDRESS value wins.
            if (ConnectionProperties.ContainsKey("DEVICE_TAG"))
                ConnectionProperties["ADDRESS_SET"] = "0-15";
            if (ConnectionProperties.ContainsKey("ADDRESS"))
                ConnectionProperties["ADDRESS_SET"] = ConnectionProperties["ADDRESS"];
            dvFinder = SOLRELIO.Network.ChannelFactory.GetDeviceFinder(this.ConnectionProperties, SOLRELIOApplication);
            dvFinder.Initialize(this.ConnectionProperties);
            dvFinder.Find();
            DecreaseTimeRemaining(3);
            // Blocks the calling thread until the finder reports it is done, polling every 50 ms
            // with no timeout.
            while (dvFinder.IsInProgress())
                Thread.Sleep(50);

            if (dvFinder.GetDeviceList().Count == 0)
            {
                diag.StatusCode = StatusCode.Bad;
                this.IsConnected = false;
                this._IsInProgress = false;
                return diag;
            }

            // Only the first device in the list is used; any others found are ignored.
            DeviceIdentity Identity = dvFinder.GetDeviceList()[0];
            if (Identity == null)
            {
                diag.StatusCode = StatusCode.Bad;
                this.IsConnected = false;
                this._IsInProgress = false;
                return diag;
            }
            else
            {
                DeviceDefinition devicedef;
                devicedef = this.SOLRELIOApplication.DeviceRegistry.Configuration.GetDeviceDefinition(Identity);
                if (devicedef == null)
                {
                    diag.StatusCode = StatusCode.Bad;
                    this.IsConnected = false;
                    this._IsInProgress = false;
                    return diag;
                }
                IChannel channel;
                // The out parameter replaces the Good diag created above, so from here on the
                // returned status is whatever the channel factory reported.
                channel = SOLRELIO.Network.ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, this.SOLRELIOApplication, out diag);
                if (diag.StatusCode == StatusCode.Bad)
                {
                    this.IsConnected = false;
                    this._IsInProgress = false;
                    return diag;
                }
                DecreaseTimeRemaining(1);
                DataSourceDefinition @datadefinition;
                @datadefinition = devicedef.GetDataSource(Identity.ConnectionType);
                DecreaseTimeRemaining(1);
                HartConfiguration hartDS = new HartConfiguration(@datadefinition.ConfigurationPath);
                // The data source class is named in the definition and created through a
                // constructor that takes the connection properties and the application; the as
                // cast gives null if the loaded type is not a HartDataSource.
                Type type = TypeLoader.LoadType(@datadefinition.Type);
                HartDataSource dataSource = Activator.CreateInstance(type, ConnectionProperties, SOLRELIOApplication) as HartDataSource;
                dataSource.Identity = Identity;
                dataSource.DataSourceDefinition = @datadefinition;

                dataSource.DeviceDefinition = devicedef;
                dataSource.ConfigurationPath = @datadefinition.ConfigurationPath;
                DecreaseTimeRemaining(1);
                dataSource.Initialize();
                base.DataSource = dataSource;
                DecreaseTimeRemaining(1);
                base.ConnectedDeviceString = Common.NamedProperties.ToString(Identity);
                base.Identity = base.DataSource.Identity;
                DecreaseTimeRemaining(1);
                // Once the data source is ready, the countdown is forced to zero, whatever the
                // small decreases above left.
                _TimeRemaining = 0;

                // DeviceSetup runs before IsConnected is set to true, so it sees the connector as
                // still disconnected and still in progress.
                if (DeviceSetup != null)
                    DeviceSetup.SetupDevice(this);
                base.IsConnected = true;
                this._IsInProgress = false;
                return diag;
            }
        }
    }
}
