using System;
using System.IO;
using HartDeviceSimulator;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.HART;
using Xunit;

namespace HART.Tests
{
    public class HartTests
    {
        // 002 ships its configuration and registry in Hart/ beside its assembly; their paths are relative to it.
        private static readonly string Directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Hart");
        private static readonly TestApplication Application;
        private const int DeviceId = 0x123456;

        static HartTests()
        {
            Environment.CurrentDirectory = Directory;
            Application = new TestApplication(Directory);
        }

        private class TestApplication : SOLRELIOApplication
        {
            public TestApplication(string path) : base(path) { }
            public override bool BuildDevice() { return true; }
        }

        /// <summary>
        /// A simulated device at the address on a line of its own, and a data source for the
        /// address set up as a host does: connection properties, application, Initialize().
        /// </summary>
        private static HartDataSource Connect(string port, out SimulatedHartDevice device, int deviceAddress = 3, int address = 3)
        {
            device = new SimulatedHartDevice(Path.Combine(Directory, "HartDataSource.xml"), (byte)deviceAddress, 30, 200, DeviceId);
            SimulatedHartChannel.Attach(port, device);
            HartDataSource dataSource = new HartDataSource(Properties(port, address), Application);
            dataSource.ConfigurationPath = "HartDataSource.xml";
            dataSource.Initialize();
            return dataSource;
        }

        private static NamedProperties Properties(string port, int address)
        {
            return new NamedProperties
            {
                { "CONNECTION_TYPE", "solrelio.hart.serial" }, { "PORT", port }, { "ADDRESS", address.ToString() },
                { "BAUDRATE", "1200" }, { "STOP_BITS", "1" }, { "VENDOR", "30" }, { "HartDeviceID", DeviceId.ToString() }
            };
        }

        private static object Read(HartDataSource dataSource, string name, out StatusCode status)
        {
            ItemValueResult value;
            DiagnosticInfo diagnostic;
            status = dataSource.Read(new OperationContext(), new Item(name), out value, out diagnostic);
            return value.Value;
        }

        private static object Read(HartDataSource dataSource, string name)
        {
            StatusCode status;
            object value = Read(dataSource, name, out status);
            Assert.True(StatusCode.IsGood(status), name + ": " + status);
            return value;
        }

        private static StatusCode Write(HartDataSource dataSource, string name, object value)
        {
            ItemResult result;
            DiagnosticInfo diagnostic;
            return dataSource.Write(new OperationContext(), new ItemValue(name, value), out result, out diagnostic);
        }

        private static void WriteGood(HartDataSource dataSource, string name, object value)
        {
            StatusCode status = Write(dataSource, name, value);
            Assert.True(StatusCode.IsGood(status), name + ": " + status);
        }

        [Fact]
        public void ReadsAndWritesItemsOfEachCommandKind()
        {
            SimulatedHartDevice device;
            HartDataSource ds = Connect("items", out device);

            // simple read and write (long frame), read-modify-write of the other parameters
            Assert.Equal(200, Convert.ToInt32(Read(ds, "DeviceTypeCode")));
            WriteGood(ds, "DeviceTag", "FT-101");
            Assert.Equal("FT-101", Read(ds, "DeviceTag").ToString().Trim());
            Assert.Equal(new DateTime(2000, 1, 1), Read(ds, "Date"));

            // device variables by code, three reply parameters each
            device.Set("DeviceVariableValue", 12.5f);
            Assert.Equal(12.5f, Read(ds, "Density"));
            Assert.Equal((byte)4, Read(ds, "DensityVariableCode"));
            device.Set("DeviceVariableStatus", 0xC0);
            Assert.Equal(12.5f, Read(ds, "PVValue"));
            Assert.Equal(3, Read(ds, "PVStatus"));

            // set/index: each value under its own index code
            WriteGood(ds, "DensityOffset", 1.5f);
            WriteGood(ds, "ViscosityOffset", 2.5f);
            Assert.Equal(1.5f, Read(ds, "DensityOffset"));
            Assert.Equal(2.5f, Read(ds, "ViscosityOffset"));
            Assert.Equal(2.5f, Read(ds, "ViscosityOffsetByIndex"));

            // a unit read for the tertiary variable code kept in the configuration
            Assert.Equal((byte)4, Read(ds, "TertiaryVariableCode"));

            // matrix entries by curve and data index, read by a transaction taking the indexes from the data source
            WriteGood(ds, "Curve2Point3", 4.5f);
            WriteGood(ds, "Curve1Point1", 1.25f);
            Assert.Equal(4.5f, Read(ds, "Curve2Point3"));
            Assert.Equal(1.25f, Read(ds, "Curve1Point1"));

            // severity of the selected alarm, and a transaction read taking the alarm index from the data source
            WriteGood(ds, "AlarmIndexCode", 7);
            WriteGood(ds, "AlarmSeverityCode", 2);
            Assert.Equal((byte)2, Read(ds, "AlarmSeverityCode"));
            device.Set("AlarmCount", 3);
            Assert.Equal((ushort)3, Read(ds, "AlarmCount"));

            // status bits, alarm log bits (acknowledge inverted), event status word with bit 31
            device.Set("StatusWord", 0x8001);
            Assert.Equal(true, Read(ds, "DensityOutOfLimits"));
            Assert.Equal(true, Read(ds, "ElectronicsFailure"));
            device.Set("AlarmStatus", 0x0001);
            Assert.Equal(true, Read(ds, "Alarm5Active"));
            Assert.Equal(true, Read(ds, "Alarm5Acknowledged"));
            device.Set("EventStatus", 0x80000000L);
            Assert.Equal(true, Read(ds, "EventLatched"));
            WriteGood(ds, "EventNotifyEnabled", 1);
            Assert.Equal(true, Read(ds, "EventNotifyEnabled"));
            Assert.Equal(true, Read(ds, "EventLatched"));
        }

        [Fact]
        public void ReadsAndWritesModbusRegistersThroughHart()
        {
            SimulatedHartDevice device;
            HartDataSource ds = Connect("tunnel", out device);

            // a register item: type and address from its variable, the value through the tunnel
            WriteGood(ds, "DensityRegister", 998.5f);
            Assert.Equal(998.5f, Read(ds, "DensityRegister"));
            Assert.Equal("DensityRegister", Read(ds, "ModbusDataItemName"));

            // items whose type and address the command definition names (ModbusOverHart* configuration items)
            WriteGood(ds, "LineTemperatureRegister", 21.5f);
            Assert.Equal(21.5f, Read(ds, "LineTemperatureRegister"));
            Assert.Equal(998.5f, Read(ds, "DensityRegister"));

            // the density offset is a coil at 441 and comes back under its own name
            WriteGood(ds, "SaveDensityOffset", true);
            Assert.Equal(true, Read(ds, "SaveDensityOffset"));
        }

        [Fact]
        public void SelectsPollingSlotsAndTemperatureSources()
        {
            SimulatedHartDevice device;
            HartDataSource ds = Connect("polling", out device);
            device.Set("PolledVariableCode1", 53);

            // the density variable (53) moves from slot 0 to slot 2
            WriteGood(ds, "DensityPollingSlot", 2);
            Assert.Equal(2, Read(ds, "DensityPollingSlot"));
            Assert.Equal((byte)ClearSlots.NotUsedCode, Read(ds, "PolledVariableCode1"));

            // temperature from polling (55 in a slot), then external: slots cleared, all four flags off
            WriteGood(ds, "DEN_PolledVariable_Code4", 55);
            WriteGood(ds, "EnableUseExternalTempForCalcs", true);
            Assert.Equal(1, Read(ds, "TemparatureSource"));
            Write(ds, "TemparatureSourceExt", 2);
            Assert.Equal((byte)ClearSlots.NotUsedCode, Read(ds, "DEN_PolledVariable_Code4"));
            Assert.Equal(false, Read(ds, "EnableUseExternalTempForCalcs"));
            Assert.Equal(2, Read(ds, "TemparatureSource"));
        }

        [Fact]
        public void ReportsTheExternalTemperatureSourceAndAFailedSwitch()
        {
            SimulatedHartDevice device;
            HartDataSource ds = Connect("external", out device);

            // all four flags off after the switch to the external source: reported as 2
            device.Set("DEN_PolledVariable_Code4", 55);
            WriteGood(ds, "TemparatureSourceExt", 2);
            Assert.Equal(2, Read(ds, "TemparatureSourceExt"));

            // a slot the device will not clear fails the switch
            device.Set("DEN_PolledVariable_Code4", 55);
            device.WriteProtectedVariables.Add("DEN_PolledVariable_Code4");
            Assert.False(StatusCode.IsGood(Write(ds, "TemparatureSourceExt", 2)));
        }

        [Fact]
        public void TunnelsRegisterValuesOutsideTheSignedRange()
        {
            SimulatedHartDevice device;
            HartDataSource ds = Connect("unsigned", out device);

            WriteGood(ds, "ModbusOverHartStartingAddress", 300);
            WriteGood(ds, "ModbusOverHartDataType", 2);
            WriteGood(ds, "ModbusDataValue", 40000);
            Assert.Equal(40000, Convert.ToInt32(Read(ds, "ModbusDataValue")));
            WriteGood(ds, "ModbusOverHartDataType", 3);
            WriteGood(ds, "ModbusDataValue", 4000000000L);
            Assert.Equal(4000000000L, Convert.ToInt64(Read(ds, "ModbusDataValue")));
        }

        [Fact]
        public void DerivesItemsFromConfigurationAndOtherItems()
        {
            SimulatedHartDevice device;
            HartDataSource ds = Connect("derived", out device);

            WriteGood(ds, "ModbusOverHartStartingAddress", 300);
            Assert.Equal("300", Read(ds, "ModbusOverHartStartingAddress"));
            WriteGood(ds, "PVCode", 7);
            Assert.Equal("7", Read(ds, "PVTransmitterCode"));
            Assert.Equal(3, Read(ds, "DeviceAddress"));

            device.Set("StatusWord", 0x0001);
            Assert.Equal("OutOfLimits", Read(ds, "DeviceStatus"));
            device.Set("StatusWord", 0x8001);
            Assert.Equal("Failed", Read(ds, "DeviceStatus"));
            Assert.Equal(false, Read(ds, "CorrectedTimePeriodSignalOutofRange"));
            device.Set("StatusWord", 0x0004);
            Assert.Equal(true, Read(ds, "CorrectedTimePeriodSignalOutofRange"));
            device.Set("KDVFailureStatus", 0x0004);
            Assert.Equal(true, Read(ds, "KDVDriveGainFailure"));

            device.DeviceStatus = 0x80;
            Read(ds, "DeviceTypeCode");
            Assert.Equal("1", Read(ds, "DeviceFaultStatus"));
        }

        [Fact]
        public void ConnectsThroughTheConnectorFindingTheDeviceAmongAddresses()
        {
            SimulatedHartDevice device = new SimulatedHartDevice(Path.Combine(Directory, "HartDataSource.xml"), 9, 30, 200, DeviceId);
            SimulatedHartChannel.Attach("serial", device);
            NamedProperties properties = Properties("serial", 0);
            properties.Remove("ADDRESS");
            properties.Remove("VENDOR");
            properties.Remove("HartDeviceID");
            properties["ADDRESS_SET"] = "0-15";

            HartDataSourceConnector connector = new HartDataSourceConnector(Application);
            connector.Initialize(properties);
            DiagnosticInfo diagnostic = connector.Connect();

            Assert.True(StatusCode.IsGood(diagnostic.StatusCode), diagnostic.StatusCode.ToString());
            HartDataSource ds = (HartDataSource)((SOLRELIO.Network.IDataSourceConnector)connector).DataSource;
            Assert.Equal(9, ds.Address);
            Assert.Equal(DeviceId.ToString(), ds.Identity["HartDeviceID"]);
            Assert.Equal("30", ds.Identity["VENDOR"]);
            // the tag is read in a long frame, addressed by the identity the finder found
            WriteGood(ds, "DeviceTag", "TAG9");
            Assert.Equal("TAG9", Read(ds, "DeviceTag").ToString().Trim());
        }

        [Fact]
        public void DeviceErrorsAndSilenceGiveTheirStatus()
        {
            SimulatedHartDevice device;
            HartDataSource ds = Connect("errors", out device);

            // a command error reply carries no data, so the write counts as Bad; the device answered
            WriteGood(ds, "DeviceTag", "OLDTAG");
            device.WriteProtectedVariables.Add("DeviceTag");
            StatusCode status = Write(ds, "DeviceTag", "NEWTAG");
            Assert.Equal(StatusCode.BadCode, status.Code);
            Assert.Equal("OLDTAG", Read(ds, "DeviceTag").ToString().Trim());
            Assert.Equal(0, Read(ds, "DeviceCommunicationStatus"));

            HartDataSource silent = Connect("silent", out device, 3, 4);
            for (int i = 0; i < 5; i++)
            {
                Read(silent, "DeviceTypeCode", out status);
                Assert.Equal(StatusCode.BadCode, status.Code);
            }
            Assert.Equal(1, Read(silent, "DeviceCommunicationStatus"));
        }

        [Fact]
        public void DeviceQueryKeysOnPortAndAddress()
        {
            NamedProperties properties = new NamedProperties { { "PORT", "COM3" }, { "ADDRESS", "5" } };
            Assert.Equal("Hart.COM3.5", new HartDeviceQuery(properties).UniqueKey);
        }
    }
}
