/*
 * Exercises the Modbus data source against SimulatedModbusSlave: connecting, reading and writing
 * named items, tasks, the traffic log, parameter changes, device finding and error statuses. xUnit
 * builds the class once per test, so each test gets a new slave and application, and Dispose shuts
 * the slave down afterwards. Most tests go through Connect, which runs ModbusDataSourceConnector
 * on properties from Properties; others build GenericDataSource directly on TestConfiguration.xml
 * and call Initialize. Read and Write wrap a single item in a collection and return its one
 * result. Tests that open a serial line disconnect at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ModbusSlaveSimulator;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Modbus;
using SOLRELIO.Network;
using Xunit;

namespace Modbus.Tests
{
    /// <summary>
    /// The Modbus jobs of 003 against the simulated slave: over TCP on 127.0.0.1, over RTU and ASCII
    /// on a pseudo-terminal through the stand-in port.
    /// </summary>
    public class ModbusTests : IDisposable
    {
        /// <summary>
        /// Assembly-qualified type name passed as SERIAL_PORT_TYPE for RTU and ASCII connections,
        /// so the serial port class is loaded by name.
        /// </summary>
        private const string PtyPort = "SerialPortStandIn.PtySerialPort, SerialPortStandIn";

        /// <summary>
        /// Minimal application: it supplies the folder the registry resolves paths against, and
        /// BuildDevice returns false without building a device.
        /// </summary>
        private class Application : SOLRELIOApplication
        {
            public Application(string path) : base(path) { }

            public override bool BuildDevice() { return false; }
        }

        /// <summary>A configured task: reads Counter when started.</summary>
        public class CounterTask : SOLRELIOTask
        {
            /// <summary>
            /// Held as the interface and cast back to ModbusDataSource when read.
            /// </summary>
            private readonly IModbusDataSource _DataSource;
            private object _Data;

            public CounterTask(string name, IModbusDataSource dataSource) : base(name)
            {
                _DataSource = dataSource;
            }

            /// <summary>
            /// Runs synchronously: base.Start, then the Counter read, then Completed, so the data
            /// is ready as soon as Start returns.
            /// </summary>
            public override void Start()
            {
                base.Start();
                // Uses the outer class's static Read helper; the value is kept for GetData.
                _Data = Read((ModbusDataSource)_DataSource, "Counter");
                Status = SOLRELIOTaskStatus.Completed;
            }

            public override object GetData() { return _Data; }
        }

        /// <summary>
        /// The test assembly's folder, taken from its CodeBase URI and turned into a local file
        /// path.
        /// </summary>
        private static readonly string BaseDirectory = Path.GetDirectoryName(new Uri(typeof(ModbusTests).Assembly.CodeBase).LocalPath);
        private readonly Application _Application;
        /// <summary>
        /// Unit id 1 with 200 registers; the exception test relies on address 500 lying beyond
        /// them.
        /// </summary>
        private readonly SimulatedModbusSlave _Slave = new SimulatedModbusSlave(1, 200);

        public ModbusTests()
        {
            // The registry names the Modbus configuration by a path relative to the application folder.
            Directory.SetCurrentDirectory(BaseDirectory);
            // Built after the current directory is set, so relative configuration paths resolve in
            // the test folder.
            _Application = new Application(BaseDirectory);
        }

        public void Dispose()
        {
            _Slave.Dispose();
        }

        /// <summary>
        /// port is the TCP port number for TCP and the serial port name otherwise; ADDRESS 1
        /// matches the slave's unit id.
        /// </summary>
        private static NamedProperties Properties(string connectionType, string port)
        {
            var properties = new NamedProperties();
            properties["CONNECTION_TYPE"] = connectionType;
            properties["PORT"] = port;
            properties["ADDRESS"] = "1";
            properties["VENDOR"] = "1";
            properties["DEVICE_TYPE_CODE"] = "1";
            // TCP needs only the host address; RTU and ASCII get a baud rate of 19200 and the port
            // type instead.
            if (connectionType == "solrelio.modbus.serial.tcp")
            {
                properties["IPADDRESS"] = "127.0.0.1";
            }
            else
            {
                properties["BAUDRATE"] = "19200";
                properties["SERIAL_PORT_TYPE"] = PtyPort;
            }
            return properties;
        }

        private NamedProperties Tcp()
        {
            // StartTcp opens the slave's listener and returns the port it listens on.
            return Properties("solrelio.modbus.serial.tcp", _Slave.StartTcp().ToString());
        }

        /// <summary>
        /// Initialize and Connect must both report good; the diagnostic's AdditionalInfo is the
        /// failure message, and the data source is taken from the connector only after that.
        /// </summary>
        private ModbusDataSource Connect(NamedProperties properties)
        {
            var connector = new ModbusDataSourceConnector(_Application);
            Assert.True(StatusCode.IsGood(connector.Initialize(properties)));
            DiagnosticInfo info = connector.Connect();
            Assert.True(StatusCode.IsGood(info.StatusCode), info.AdditionalInfo);
            Assert.True(connector.IsConnected);
            return (ModbusDataSource)connector.DataSource;
        }

        private static object Read(ModbusDataSource dataSource, string name)
        {
            ItemValueResult[] values;
            DiagnosticInfo[] infos;
            dataSource.Read(new OperationContext(), new ItemCollection { new Item(name) }, out values, out infos);
            // A missing result gives null rather than throwing, so a failed read shows up as a
            // null value.
            return values[0] == null ? null : values[0].Value;
        }

        private static ItemResult Write(ModbusDataSource dataSource, string name, object value)
        {
            var results = new ItemResult[1];
            var infos = new DiagnosticInfo[1];
            // Results and infos are one-element arrays passed by ref; the item's result is the
            // first slot.
            dataSource.Write(new OperationContext(), new ItemValueCollection { new ItemValue(name, value) }, ref results, ref infos);
            return results[0];
        }

        private static ModbusCommandDefinition Register(int address)
        {
            // An ad hoc holding-register item at the given address, named R plus the address, for
            // reads and writes outside the configuration.
            return new ModbusCommandDefinition { Name = "R" + address, StringLocation = "HoldingRegister", Address = address, Length = 2, DataType = "UInt16" };
        }

        [Fact]
        public void ConnectsOverTcp()
        {
            ModbusDataSource dataSource = Connect(Tcp());

            // The connector yields a GenericDataSource at address 1, whose configuration defines
            // Temperature.
            Assert.IsType<GenericDataSource>(dataSource);
            Assert.Equal(1, dataSource.Address);
            Assert.NotNull(dataSource.ModbusConfiguration.GetDataItemDefinition("Temperature"));
        }

        [Fact]
        public void ReadsNamedItemsOfEachCommandFamilyOverTcp()
        {
            _Slave.SetHoldingRegisters(10, 0x41AC, 0x0000);          // 21.5f, high byte first
            _Slave.SetHoldingRegisters(12, 1234);
            _Slave.SetHoldingRegisters(20, 0x5441, 0x4731, 0, 0);     // "TAG1"
            _Slave.SetInputRegisters(30, 777);
            _Slave.SetCoils(5, true);
            _Slave.SetDiscreteInputs(3, true);                        // coil 3 stays off
            _Slave.SetHoldingRegisters(50, 0x0021);                   // bit 0 on, bits 4..5 = 2
            _Slave.SetHoldingRegisters(51, 0x000A);                   // bits 1 and 3
            _Slave.SetHoldingRegisters(60, 0x0005, 0x0A00);           // ValveConfig 0xA5
            _Slave.SetHoldingRegisters(70, 0x4241, 0x4443);           // "ABCD", low byte first
            _Slave.SetHoldingRegisters(80, 7, 3);
            _Slave.SetHoldingRegisters(91, 4321);
            ModbusDataSource dataSource = Connect(Tcp());

            // 0x41AC0000 has exponent 131, so 2^4, and mantissa 1.34375, giving 21.5.
            Assert.Equal(21.5f, Read(dataSource, "Temperature"));
            Assert.Equal((ushort)1234, Read(dataSource, "Counter"));
            Assert.Equal("TAG1", Read(dataSource, "DeviceTag"));
            Assert.Equal((ushort)777, Read(dataSource, "Level"));
            Assert.Equal(true, Read(dataSource, "PumpRunning"));
            Assert.Equal(true, Read(dataSource, "AlarmInput"));
            Assert.Equal((ushort)4321, Read(dataSource, "RangeUpper"));
            // Register 90 is read after the RangeUpper read and holds 3, the value set at register
            // 81; nothing in this test writes 90 directly.
            Assert.Equal((ushort)3, _Slave.GetHoldingRegisters(90, 1)[0]);
            Assert.Equal("Running", Read(dataSource, "PumpState"));
            Assert.Equal("Auto", Read(dataSource, "OperatingMode"));
            // The low nibble of register 60 gives 5 and bits 8 to 11 of register 61 give A, making
            // 0xA5.
            Assert.Equal(0xA5, Read(dataSource, "ValveConfig"));
            Assert.Equal("ABCD", Read(dataSource, "SerialNumber"));
            Assert.Equal(3, Read(dataSource, "AlarmGroups"));
            Assert.Equal(true, Read(dataSource, "HighAlarm"));
            Assert.Equal(false, Read(dataSource, "AnyAlarm"));
            Assert.Equal(37.0, Read(dataSource, "TotalFlow"));
            Assert.Equal("Online", Read(dataSource, "CounterState"));
        }

        [Theory]
        [InlineData("solrelio.modbus.serial.rtu", ModbusSerialMode.Rtu)]
        [InlineData("solrelio.modbus.serial.ascii", ModbusSerialMode.Ascii)]
        public void ReadsAnItemOverASerialLine(string connectionType, ModbusSerialMode mode)
        {
            _Slave.SetHoldingRegisters(10, 0xC120, 0x0000);          // -10.0f
            ModbusDataSource dataSource = Connect(Properties(connectionType, _Slave.StartSerial(mode)));

            Assert.Equal(-10.0f, Read(dataSource, "Temperature"));
            // Disconnect releases the serial port the slave shares.
            dataSource.Disconnect();
        }

        [Fact]
        public void WritesNamedItemsIncludingACoil()
        {
            // Every other bit is set, so the composite write must change only its own nibbles.
            _Slave.SetHoldingRegisters(60, 0xFFF0, 0xF0FF);
            ModbusDataSource dataSource = Connect(Tcp());

            // A composite item is written before it was ever read.
            Assert.True(StatusCode.IsGood(Write(dataSource, "ValveConfig", 0xA5).StatusCode));
            // Writing 0xA5 changes only the low nibble of 60 and bits 8 to 11 of 61: 0xFFF0
            // becomes 0xFFF5, 0xF0FF becomes 0xFAFF.
            Assert.Equal(new ushort[] { 0xFFF5, 0xFAFF }, _Slave.GetHoldingRegisters(60, 2));
            Assert.True(StatusCode.IsGood(Write(dataSource, "PumpRunning", true).StatusCode));
            Assert.Equal(new[] { true }, _Slave.GetCoils(5, 1));
            Assert.True(StatusCode.IsGood(Write(dataSource, "Setpoint", -5).StatusCode));
            Assert.True(StatusCode.IsGood(Write(dataSource, "Temperature", 21.5f).StatusCode));
            Assert.True(StatusCode.IsGood(Write(dataSource, "RangeUpper", 88).StatusCode));
            Assert.True(StatusCode.IsGood(Write(dataSource, "AlarmGroups", 6).StatusCode));
            Assert.True(StatusCode.IsGood(Write(dataSource, "ValveOpening", 50).StatusCode));
            Assert.True(StatusCode.IsGood(Write(dataSource, "SerialNumber", "WXYZ").StatusCode));
            Assert.True(StatusCode.IsGood(Write(dataSource, "HighAlarm", true).StatusCode));

            // 21.5f is written in the same high-word-first order it is read in.
            Assert.Equal(new ushort[] { 0x41AC, 0x0000 }, _Slave.GetHoldingRegisters(10, 2));
            // -5 is stored as its 16-bit two's complement, 0xFFFB.
            Assert.Equal((ushort)0xFFFB, _Slave.GetHoldingRegisters(13, 1)[0]);
            // Writing RangeUpper puts 3 in register 90 and the value 88 in 91.
            Assert.Equal(new ushort[] { 3, 88 }, _Slave.GetHoldingRegisters(90, 2));
            Assert.Equal((ushort)0x000E, _Slave.GetHoldingRegisters(51, 1)[0]);   // bits 1, 2 from 6; bit 3 set
            // ValveOpening written as 50 arrives as 2000, a factor of 40 between host and device
            // value.
            Assert.Equal((ushort)2000, _Slave.GetHoldingRegisters(62, 1)[0]);
            // Low byte first: W (0x57) and X (0x58) give 0x5857, Y and Z give 0x5A59.
            Assert.Equal(new ushort[] { 0x5857, 0x5A59 }, _Slave.GetHoldingRegisters(70, 2));
        }
    
        [Fact]
        public void RunsAConfiguredTask()
        {
            _Slave.SetHoldingRegisters(12, 42);
            // The data source is built on TestConfiguration.xml directly rather than through the
            // connector, and Initialize loads it.
            var dataSource = new GenericDataSource(Tcp(), _Application) { ConfigurationPath = "TestConfiguration.xml" };
            dataSource.Initialize();

            // The diagnostic's Data carries the id of the started task, used for status, data and
            // close.
            DiagnosticInfo info = dataSource.ExecuteTask("ReadCounter");

            Assert.True(StatusCode.IsGood(info.StatusCode));
            string id = (string)info.Data;
            Assert.Equal(SOLRELIOTaskStatus.Completed, dataSource.GetTaskStatus(id));
            Assert.Equal((ushort)42, dataSource.GetData(id));
            Assert.True(dataSource.CloseTask(id));
            // A task name absent from the configuration gives a status that is not good.
            Assert.False(StatusCode.IsGood(dataSource.ExecuteTask("NoSuchTask").StatusCode));
        }

        [Fact]
        public void KeepsTheChannelTrafficLog()
        {
            ModbusDataSource dataSource = Connect(Tcp());
            // Entries logged so far, so the read below can be found as the one entry after them.
            int before = dataSource.GetChannelTrafficData(0, 1000).Count;

            Read(dataSource, "Counter");

            var entry = dataSource.GetChannelTrafficData(before, 10).Single();
            // MBAP header, unit 1, read holding registers from 12, quantity 1; the reply from the unit on.
            Assert.Equal(new byte[] { 0, 0, 0, 6, 1, 3, 0, 12, 0, 1 }, ((byte[])entry.RequestData.Data).Skip(2).ToArray());
            // Reply: unit 1, function 3, byte count 2 and the value 0, since register 12 was never
            // set in this test.
            Assert.Equal(new byte[] { 1, 3, 2, 0, 0 }, (byte[])entry.ResponseData.Data);
            Assert.True(entry.ResponseData.IsValid);
        }

        [Fact]
        public void ChangesConnectionParameters()
        {
            _Slave.SetHoldingRegisters(12, 99);
            ModbusDataSource dataSource = Connect(Tcp());
            // The slave now answers only unit 7, so the read below succeeds only if the new
            // address is in use.
            _Slave.UnitId = 7;
            var changed = new NamedProperties(dataSource.ConnectionProperties);
            changed["ADDRESS"] = "7";

            dataSource.SetConnectionParameters(changed);

            Assert.Equal(7, dataSource.Address);
            Assert.Equal("7", dataSource.Identity["ADDRESS"]);
            Assert.Equal((ushort)99, Read(dataSource, "Counter"));
        }

        [Fact]
        public void FindsTcpDevices()
        {
            NamedProperties properties = Tcp();
            // ADDRESS_SET replaces ADDRESS, giving the finder the addresses to probe.
            properties.Remove("ADDRESS");
            properties["ADDRESS_SET"] = "1";
            IDeviceFinder finder = ChannelFactory.GetDeviceFinder(properties, _Application);

            finder.Initialize(properties);
            finder.Find();

            // Find has finished when it returns, so the single device at address 1 is already
            // listed.
            Assert.False(finder.IsInProgress());
            Assert.NotNull(finder.DataSource);
            Assert.Equal(1, finder.GetDeviceList().Single().Address);
        }

        [Fact]
        public void AnExceptionReplyGivesTheErrorStatusAndNoTimeout()
        {
            ModbusDataSource tcp = Connect(Tcp());
            ModbusDataSource rtu = Connect(Properties("solrelio.modbus.serial.rtu", _Slave.StartSerial(ModbusSerialMode.Rtu)));
            ModbusItemValueResult result;
            DiagnosticInfo info;
            var watch = Stopwatch.StartNew();

            // Register 500 is beyond the slave's 200: exception reply 02.
            Assert.Equal(5100, tcp.Read(new OperationContext(), new ModbusItem(Register(500)), out result, out info).Code);
            Assert.Equal(5100, rtu.Read(new OperationContext(), new ModbusItem(Register(500)), out result, out info).Code);
            ModbusItemResult written;
            Assert.Equal(2, tcp.Write(new OperationContext(), new ModbusItemValue(Register(500), 1), out written, out info).Code);
            Assert.Equal(2, rtu.Write(new OperationContext(), new ModbusItemValue(Register(500), 1), out written, out info).Code);
            // Under a second in total shows the exception replies were taken as answers, not
            // waited on until timeout.
            Assert.True(watch.ElapsedMilliseconds < 1000);
            rtu.Disconnect();
        }

        [Fact]
        public void NoAnswerGivesTheTimeoutStatus()
        {
            ModbusDataSource dataSource = Connect(Properties("solrelio.modbus.serial.rtu", _Slave.StartSerial(ModbusSerialMode.Rtu)));
            // The slave stops answering unit 1, and no retry is allowed, so one unanswered request
            // ends in Timeout.
            _Slave.UnitId = 9;
            ModbusItemValueResult result;
            DiagnosticInfo info;

            StatusCode status = dataSource.Read(new OperationContext { NumberOfRetry = 0 }, new ModbusItem(Register(12)), out result, out info);

            Assert.Equal((int)ModbusStatusCode.Timeout, status.Code);
            // The communication status reads 1 after the timeout, where a good connection reads 0.
            Assert.Equal(1, dataSource.GetCommunicationStatus());
            dataSource.Disconnect();
        }

        [Fact]
        public void WritesThroughTheConfiguredHostToDeviceConverter()
        {
            var dataSource = new GenericDataSource(Tcp(), _Application) { ConfigurationPath = "TestConfiguration.xml" };
            dataSource.Initialize();

            // Mode is a Byte item written as UInt16: 300 does not fit a byte.
            Assert.True(StatusCode.IsGood(Write(dataSource, "Mode", 300).StatusCode));
            Assert.Equal((ushort)300, _Slave.GetHoldingRegisters(52, 1)[0]);
        }

        [Fact]
        public void DecodesANegativeInt24AndAllEightBytesOfADouble()
        {
            // Offset reads three bytes FF FF FE; sign extension from the top bit gives -2, and the
            // pad byte 00 is left out.
            _Slave.SetHoldingRegisters(100, 0xFFFF, 0xFE00);                  // -2 in three bytes, then a pad byte
            // 0x3FB999999999999A is the nearest double to 0.1, so all eight bytes must be decoded
            // for Equal to pass.
            _Slave.SetHoldingRegisters(110, 0x3FB9, 0x9999, 0x9999, 0x999A);  // 0.1, high byte first
            var dataSource = new GenericDataSource(Tcp(), _Application) { ConfigurationPath = "TestConfiguration.xml" };
            dataSource.Initialize();

            Assert.Equal(-2, Read(dataSource, "Offset"));
            Assert.Equal(0.1, Read(dataSource, "Density"));
        }

        [Fact]
        public void ABitCompositeWithAnUnreadableBitIsBadNotShifted()
        {
            // SplitAlarms cannot read one of its bits, so the whole item is reported bad with a
            // null value rather than the other bits shifted into its place.
            _Slave.SetHoldingRegisters(51, 0x0001);
            var dataSource = new GenericDataSource(Tcp(), _Application) { ConfigurationPath = "TestConfiguration.xml" };
            dataSource.Initialize();
            ItemValueResult[] values;
            DiagnosticInfo[] infos;

            dataSource.Read(new OperationContext(), new ItemCollection { new Item("SplitAlarms") }, out values, out infos);

            Assert.False(StatusCode.IsGood(values[0].StatusCode));
            Assert.Null(values[0].Value);
        }

        [Fact]
        public void AGoodReadOfADerivedItemReturnsGood()
        {
            _Slave.SetHoldingRegisters(50, 0x0001);
            _Slave.SetHoldingRegisters(51, 0x0008);
            ModbusDataSource dataSource = Connect(Tcp());

            // The status returned by Read itself, not only each value's, must be good for derived
            // items.
            foreach (string name in new[] { "HighAlarm", "PumpState", "AnyAlarm", "CounterState" })
            {
                ItemValueResult[] values;
                DiagnosticInfo[] infos;
                Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext(), new ItemCollection { new Item(name) }, out values, out infos)), name);
            }
        }

        [Fact]
        public void ReadsTheCommunicationStatus()
        {
            ModbusDataSource dataSource = Connect(Tcp());
            ItemValueResult[] values;
            DiagnosticInfo[] infos;

            dataSource.Read(new OperationContext(), new ItemCollection { new Item("DeviceCommunicationStatus") }, out values, out infos);

            // A healthy connection reads status 0, and an info object comes with it.
            Assert.Equal(0, values[0].Value);
            Assert.NotNull(infos[0]);
        }

        [Fact]
        public void ReleasingASharedSerialChannelReturnsAndLeavesItToTheOthers()
        {
            _Slave.SetHoldingRegisters(12, 5);
            // The same properties are used twice, so both data sources get one shared serial
            // channel.
            NamedProperties properties = Properties("solrelio.modbus.serial.rtu", _Slave.StartSerial(ModbusSerialMode.Rtu));
            ModbusDataSource first = Connect(properties);
            ModbusDataSource second = Connect(properties);
            Assert.Same(first.Channel, second.Channel);

            // Disconnect runs on another task with a two-second limit so a hang fails the test
            // instead of blocking it.
            Assert.True(Task.Run(() => first.Disconnect()).Wait(2000));

            // After the first release the second data source still reads register 12's value 5
            // over the shared channel.
            Assert.Equal((ushort)5, Read(second, "Counter"));
            Assert.True(Task.Run(() => second.Disconnect()).Wait(2000));
        }
    }
}
