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
        private static readonly string Directory = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly TestApplication Application;
        private const int DeviceId = 0x123456;

        static HartTests()
        {
            Environment.CurrentDirectory = Directory;
            NLog.Config.SimpleConfigurator.ConfigureForConsoleLogging(NLog.LogLevel.Debug); //DEBUG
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

            // set/index: each value under its own index code
            WriteGood(ds, "DensityOffset", 1.5f);
            WriteGood(ds, "ViscosityOffset", 2.5f);
            Assert.Equal(1.5f, Read(ds, "DensityOffset"));
            Assert.Equal(2.5f, Read(ds, "ViscosityOffset"));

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
    }
}
