/*
 * Searches one Modbus TCP host for slave addresses that respond. Initialize reads the port, IP
 * address and ADDRESS_SET list from the connection properties and sets the time estimate. Find
 * then checks those properties, tests that a channel can be opened, and creates and initializes
 * the data source named by the channel definition. It finally calls PollDevice, which probes each
 * listed address and records every one that answers. Find stops early unless Initialize has parsed
 * an IP address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    public class ModbusTCPDeviceFinder : DeviceFinderBase, IDeviceFinder
    {
        protected IModbusDataSource _Source;
        protected IPAddress _IPAddress;
        protected List<int> _DeviceAddressList;
        protected int _Port;
        /// <summary>
        /// Estimated cost of probing one address. Initialize raises it to 2000, and PollDevice
        /// subtracts it from TimeRemaining after each address.
        /// </summary>
        protected int _SingleDevicePollTimeOut = 300;

        #region Constructor and properties

        public ModbusTCPDeviceFinder(IDPIApplication application)
            : base(application)
        {
            _DeviceAddressList = new List<int>();
        }

        /// <summary>
        /// Null until Find has created a data source.
        /// </summary>
        public Network.IDataSource DataSource
        {
            get { return _Source; }
        }

        public int GetTimeRemaining()
        {
            return TimeRemaining;
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Find calls it after the data source is set up: each address of ADDRESS_SET is asked for
        /// the FloatingPointByteOrderCode item every Modbus configuration holds, and an address
        /// that answers is a device found. A derived class can poll otherwise in an override.
        /// </summary>
        protected virtual void PollDevice()
        {
            ModbusCommandDefinition probe = _Source.ModbusConfiguration.GetDataItemDefinition("FloatingPointByteOrderCode");
            foreach (int address in _DeviceAddressList)
            {
                // Stop is checked before each address, so a stop request takes effect once the
                // current read returns.
                if (IsStop) break;
                // Setting the address first points the read at that slave and lets
                // GetCurrentPollAddress report it while the read runs.
                _Source.Address = address;
                ModbusItemValueResult result;
                DiagnosticInfo diagnosticInfo;
                if (StatusCode.IsGood(_Source.Read(new OperationContext(), new ModbusItem(probe), out result, out diagnosticInfo)))
                {
                    ModbusDeviceIdentity identity = new ModbusDeviceIdentity(ConnectionProperties);
                    identity.Address = address;
                    AddDeviceList(identity);
                }
                else
                {
                    ErrorCollection.Add(diagnosticInfo);
                }
                // The estimate drops after every address, found or not, and is clamped at 0.
                TimeRemaining = Math.Max(0, TimeRemaining - _SingleDevicePollTimeOut);
            }
        }

        public virtual void Find()
        {
            // Errors from an earlier search are cleared, and any existing data source is pointed
            // back at address 0 before the new search starts.
            ErrorCollection.Clear();
            if (_Source != null)
            {
                _Source.Address = 0;
            }
            IsStop = false;
            // Each early return below clears _IsInProgress, so callers watching the flag see the
            // search end.
            _IsInProgress = true;

            if (ConnectionProperties == null)
            {
                Log.Error("Error. No ConnectionProperties information found..");
                _IsInProgress = false;
                return;
            }
            // _IPAddress is null if parsing failed in Initialize, and the search then stops here.
            if (_IPAddress == null)
            {
                Log.Error("Error. No valid IP address found..");
                _IsInProgress = false;
                return;
            }
            DiagnosticInfo errorInfo;
            // The channel is obtained only to check that this connection type can be opened; it
            // is given back below. A null errorInfo with a non-null channel counts as success.
            var channel = SOLRELIO.Network.ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, SOLRELIOApplication, out errorInfo);
            if (channel == null || (errorInfo != null && StatusCode.IsError(errorInfo.StatusCode)))
            {
                Log.Error(String.Format("Failed to Initialize the channel for the type {0}", ConnectionProperties["CONNECTION_TYPE"]));
                ErrorCollection.Add(errorInfo);
                _IsInProgress = false;
                return;
            }
            if (ConnectionProperties.ContainsKey("MAX_TIMEOUT"))
                ConnectionProperties.GetAsInteger("MAX_TIMEOUT");

            // The parsed address and port are written back as strings, so the data source created
            // below gets the values Initialize accepted.
            ConnectionProperties["IPADDRESS"] = _IPAddress.ToString();
            ConnectionProperties["PORT"] = _Port.ToString();

            string connectionType = ConnectionProperties["CONNECTION_TYPE"];
            var channelDefinition = SOLRELIOApplication.DeviceRegistry.Configuration.GetChannelDefinition(connectionType);
            if (channelDefinition == null)
            {
                Log.Error(String.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTION_TYPE"]));
                _IsInProgress = false;
                return;
            }
            // The data-source type is read from the channel configuration and must implement
            // IModbusDataSource (with a constructor taking the application). Otherwise the cast
            // gives null and the search stops.
            var dataSourceType = Util.TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType);
            var dataSource = Activator.CreateInstance(dataSourceType, SOLRELIOApplication) as IModbusDataSource;
            if (dataSource == null)

            {
                Log.Error("Failed to Initialize ModbusDataSource");
                _IsInProgress = false;
                return;
            }
            dataSource.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
            dataSource.ConnectionProperties = ConnectionProperties;
            dataSource.Identity = new ModbusDeviceIdentity(ConnectionProperties);
            dataSource.Initialize();
            // The channel taken only to test the connection is given back unless the data source
            // shares it.
            if (channel != dataSource.Channel) channel.ReleaseChannel(dataSource);
            // Until this point DataSource still returns the previous source, or null on the first
            // search.
            _Source = dataSource;
            PollDevice();
            _IsInProgress = false;
        }

        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
            _DeviceAddressList = new List<int>();
            // The value 502 remains the port only if converting PORT throws.
            _Port = 502;
            // The steps run in order and stop at the first exception. A bad IP address, for
            // example, leaves the port already set, the address list empty and the poll timeout at
            // its earlier value, and the null _IPAddress then makes Find stop.
            try
            {
                _Port = Convert.ToInt32(ConnectionProperties["PORT"]);
                _IPAddress = IPAddress.Parse(ConnectionProperties["IPADDRESS"]);
                _DeviceAddressList = SOLRELIO.Common.NamedProperties.ToList(ConnectionProperties["ADDRESS_SET"]);
                _SingleDevicePollTimeOut = 2000;
                // Three listed addresses give 3 * 2000 = 6000 as the starting estimate.
                TimeRemaining = _DeviceAddressList.Count*_SingleDevicePollTimeOut;
            }
            catch (Exception e)
            {
                Log.Error("Exception Captured", e);
                _IPAddress = null;
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Reverses the four bytes of ip. On a little-endian host 0xC0A80001 becomes 0x0100A8C0,
        /// which the IPAddress(long) constructor reads as 192.168.0.1.
        /// </summary>
        protected uint reverseBytesArray(uint ip)
        {
            byte[] bytes = BitConverter.GetBytes(ip); //Dot-notation string into byte[]
            bytes = bytes.Reverse().ToArray();
            return (uint)BitConverter.ToInt32(bytes, 0);

        }
        protected uint ipToUint(byte[] ipBytes)
        {
            ByteConverter converter = new ByteConverter();
            uint ipInUint32 = 0;
            int numberOfBits = 24;
            foreach (byte ipByte in ipBytes)
            {
                if (ipInUint32 == 0)
                {
                    ipInUint32 = ((uint)converter.ConvertTo(ipByte, typeof(uint))) << numberOfBits;
                    numberOfBits -= 8;
                }
                else
                {
                    if (numberOfBits >= 8)
                    {
                        ipInUint32 += ((uint)converter.ConvertTo(ipByte, typeof(uint))) << numberOfBits;
                    }
                    else
                    {
                        ipInUint32 += (uint)converter.ConvertTo(ipByte, typeof(uint));
                    }
                    numberOfBits -= 8;
                }
            }
            return ipInUint32;

        }
        /// <summary>
        /// Lazily yields every address from startIP to endIP inclusive as a dotted string, counting
        /// in the integer form. Nothing is yielded when startIP comes after endIP.
        /// </summary>
        public IEnumerable<string> GetIPRange(IPAddress startIP, IPAddress endIP)
        {
            uint startIPAddr = ipToUint(startIP.GetAddressBytes());
            uint endIPAddr = ipToUint(endIP.GetAddressBytes());

            for (uint ip = startIPAddr; ip <= endIPAddr; ++ip)
            {

                yield return new IPAddress(reverseBytesArray(ip)).ToString();
            }
        }

        #endregion



        #region Properties

        /// <summary>
        /// Returns 0 before any data source exists; otherwise it returns the slave address most
        /// recently set for polling.
        /// </summary>
        public virtual int GetCurrentPollAddress()
        {
            if (_Source == null) return 0;
            return _Source.Address;
        }
        #endregion

        #region IDeviceFinder Interface

        /// <summary>
        /// The explicit interface members just forward to the inherited GetErrors and
        /// ConnectionProperties.
        /// </summary>
        Common.DiagnosticInfoCollection IDeviceFinder.GetErrors()
        {
            return GetErrors();
        }

        Common.NamedProperties IDeviceFinder.ConnectionProperties
        {
            set { ConnectionProperties = value; }
            get { return ConnectionProperties; }


        }

        #endregion
    }
}
