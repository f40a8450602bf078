// Stand-in for a Modbus slave device (none can be had here): a simulated slave for tests and tries
// of the Modbus master (003). It holds its own tables (holding registers, input registers, coils,
// discrete inputs) and answers function codes 01-06, 15 and 16 by the protocol, computed from the
// request and the tables; writes change the tables. Anything else gets an exception reply
// (0x80|fc with 01 illegal function, 02 illegal data address or 03 illegal data value).
// It serves Modbus TCP on 127.0.0.1 (StartTcp) and RTU or ASCII on a serial line (StartSerial),
// on a pseudo-terminal it creates itself.
using System;
using System.Collections.Generic;

namespace ModbusSlaveSimulator
{
    /// <summary>
    /// Framing used on a serial line.
    /// </summary>
    public enum ModbusSerialMode
    {
        Rtu,
        Ascii
    }

    /// <summary>
    /// A simulated Modbus slave with its own register and coil tables.
    /// </summary>
    public class SimulatedModbusSlave : IDisposable
    {
        public const int DefaultTableSize = 10000;

        public const byte IllegalFunction = 0x01;
        public const byte IllegalDataAddress = 0x02;
        public const byte IllegalDataValue = 0x03;

        private readonly object _TableLock = new object();
        private readonly ushort[] _HoldingRegisters;
        private readonly ushort[] _InputRegisters;
        private readonly bool[] _Coils;
        private readonly bool[] _DiscreteInputs;
        private readonly List<IDisposable> _Servers = new List<IDisposable>();

        public SimulatedModbusSlave()
            : this(1, DefaultTableSize)
        {
        }

        /// <summary>
        /// Each table holds addresses 0 .. tableSize-1; a request beyond them gets exception 02.
        /// </summary>
        public SimulatedModbusSlave(byte unitId, int tableSize = DefaultTableSize)
        {
            UnitId = unitId;
            _HoldingRegisters = new ushort[tableSize];
            _InputRegisters = new ushort[tableSize];
            _Coils = new bool[tableSize];
            _DiscreteInputs = new bool[tableSize];
        }

        /// <summary>
        /// Slave address (unit identifier) this slave answers to. On a serial line address 0 is a
        /// broadcast (writes are done, nothing is answered) and other addresses get no answer. Over
        /// TCP the slave also answers 0 and 255 ("the device itself") and stays silent for others.
        /// </summary>
        public byte UnitId { get; set; }

        #region Table access for tests

        public void SetHoldingRegisters(int address, params ushort[] values)
        {
            lock (_TableLock) { Array.Copy(values, 0, _HoldingRegisters, address, values.Length); }
        }

        public ushort[] GetHoldingRegisters(int address, int count)
        {
            var values = new ushort[count];
            lock (_TableLock) { Array.Copy(_HoldingRegisters, address, values, 0, count); }
            return values;
        }

        public void SetInputRegisters(int address, params ushort[] values)
        {
            lock (_TableLock) { Array.Copy(values, 0, _InputRegisters, address, values.Length); }
        }

        public void SetCoils(int address, params bool[] values)
        {
            lock (_TableLock) { Array.Copy(values, 0, _Coils, address, values.Length); }
        }

        public bool[] GetCoils(int address, int count)
        {
            var values = new bool[count];
            lock (_TableLock) { Array.Copy(_Coils, address, values, 0, count); }
            return values;
        }

        public void SetDiscreteInputs(int address, params bool[] values)
        {
            lock (_TableLock) { Array.Copy(values, 0, _DiscreteInputs, address, values.Length); }
        }

        #endregion

        #region Start / stop

        /// <summary>
        /// Serves Modbus TCP on 127.0.0.1 at an ephemeral port and returns the port.
        /// </summary>
        public int StartTcp()
        {
            var server = new ModbusTcpSlaveServer(this);
            lock (_Servers) { _Servers.Add(server); }
            return server.Port;
        }

        /// <summary>
        /// Creates a pseudo-terminal pair, serves RTU or ASCII on its master side and returns the
        /// path of the slave side (/dev/pts/N), which the Modbus master opens as its serial port.
        /// </summary>
        public string StartSerial(ModbusSerialMode mode)
        {
            var terminal = PseudoTerminal.Open();
            var server = new ModbusSerialSlaveServer(this, terminal.MasterFd, mode, terminal);
            lock (_Servers) { _Servers.Add(server); }
            return terminal.SlavePath;
        }

        /// <summary>
        /// Stops every TCP and serial server of this slave; the tables are kept.
        /// </summary>
        public void Stop()
        {
            List<IDisposable> servers;
            lock (_Servers)
            {
                servers = new List<IDisposable>(_Servers);
                _Servers.Clear();
            }
            foreach (var server in servers)
            {
                server.Dispose();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        #endregion

        #region Protocol

        /// <summary>
        /// True when a request to this unit id is for this slave. Serial lines also treat 0 as a
        /// broadcast to every slave; TCP also accepts 0 and 255.
        /// </summary>
        internal bool IsAddressedTo(byte unitId, bool tcp)
        {
            if (unitId == UnitId || unitId == 0)
                return true;
            return tcp && unitId == 255;
        }

        /// <summary>
        /// Processes one request PDU (function code and data) against the tables and returns the
        /// response PDU, which is an exception reply when the request cannot be served.
        /// </summary>
        internal byte[] ProcessPdu(byte[] pdu)
        {
            lock (_TableLock)
            {
                byte functionCode = pdu.Length > 0 ? pdu[0] : (byte)0;
                byte exceptionCode;
                byte[] response;
                switch (functionCode)
                {
                    case 0x01:
                        exceptionCode = ReadBits(pdu, _Coils, out response);
                        break;
                    case 0x02:
                        exceptionCode = ReadBits(pdu, _DiscreteInputs, out response);
                        break;
                    case 0x03:
                        exceptionCode = ReadRegisters(pdu, _HoldingRegisters, out response);
                        break;
                    case 0x04:
                        exceptionCode = ReadRegisters(pdu, _InputRegisters, out response);
                        break;
                    case 0x05:
                        exceptionCode = WriteSingleCoil(pdu, out response);
                        break;
                    case 0x06:
                        exceptionCode = WriteSingleRegister(pdu, out response);
                        break;
                    case 0x0F:
                        exceptionCode = WriteMultipleCoils(pdu, out response);
                        break;
                    case 0x10:
                        exceptionCode = WriteMultipleRegisters(pdu, out response);
                        break;
                    default:
                        exceptionCode = IllegalFunction;
                        response = null;
                        break;
                }
                if (exceptionCode != 0)
                {
                    return new byte[] { (byte)(functionCode | 0x80), exceptionCode };
                }
                return response;
            }
        }

        private static int Word(byte[] pdu, int offset)
        {
            return (pdu[offset] << 8) | pdu[offset + 1];
        }

        private static bool InTable(int address, int quantity, int tableLength)
        {
            return address + quantity <= tableLength;
        }

        private static byte ReadBits(byte[] pdu, bool[] table, out byte[] response)
        {
            response = null;
            if (pdu.Length != 5)
                return IllegalDataValue;
            int address = Word(pdu, 1);
            int quantity = Word(pdu, 3);
            if (quantity < 1 || quantity > 2000)
                return IllegalDataValue;
            if (!InTable(address, quantity, table.Length))
                return IllegalDataAddress;

            int byteCount = (quantity + 7) / 8;
            response = new byte[2 + byteCount];
            response[0] = pdu[0];
            response[1] = (byte)byteCount;
            for (int i = 0; i < quantity; i++)
            {
                if (table[address + i])
                {
                    response[2 + i / 8] |= (byte)(1 << (i % 8));
                }
            }
            return 0;
        }

        private static byte ReadRegisters(byte[] pdu, ushort[] table, out byte[] response)
        {
            response = null;
            if (pdu.Length != 5)
                return IllegalDataValue;
            int address = Word(pdu, 1);
            int quantity = Word(pdu, 3);
            if (quantity < 1 || quantity > 125)
                return IllegalDataValue;
            if (!InTable(address, quantity, table.Length))
                return IllegalDataAddress;

            response = new byte[2 + quantity * 2];
            response[0] = pdu[0];
            response[1] = (byte)(quantity * 2);
            for (int i = 0; i < quantity; i++)
            {
                response[2 + i * 2] = (byte)(table[address + i] >> 8);
                response[3 + i * 2] = (byte)(table[address + i] & 0xFF);
            }
            return 0;
        }

        private byte WriteSingleCoil(byte[] pdu, out byte[] response)
        {
            response = null;
            if (pdu.Length != 5)
                return IllegalDataValue;
            int address = Word(pdu, 1);
            int value = Word(pdu, 3);
            if (value != 0xFF00 && value != 0x0000)
                return IllegalDataValue;
            if (!InTable(address, 1, _Coils.Length))
                return IllegalDataAddress;

            _Coils[address] = value == 0xFF00;
            response = (byte[])pdu.Clone();
            return 0;
        }

        private byte WriteSingleRegister(byte[] pdu, out byte[] response)
        {
            response = null;
            if (pdu.Length != 5)
                return IllegalDataValue;
            int address = Word(pdu, 1);
            if (!InTable(address, 1, _HoldingRegisters.Length))
                return IllegalDataAddress;

            _HoldingRegisters[address] = (ushort)Word(pdu, 3);
            response = (byte[])pdu.Clone();
            return 0;
        }

        private byte WriteMultipleCoils(byte[] pdu, out byte[] response)
        {
            response = null;
            if (pdu.Length < 6)
                return IllegalDataValue;
            int address = Word(pdu, 1);
            int quantity = Word(pdu, 3);
            int byteCount = pdu[5];
            if (quantity < 1 || quantity > 1968 || byteCount != (quantity + 7) / 8 || pdu.Length != 6 + byteCount)
                return IllegalDataValue;
            if (!InTable(address, quantity, _Coils.Length))
                return IllegalDataAddress;

            for (int i = 0; i < quantity; i++)
            {
                _Coils[address + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
            }
            response = new byte[5];
            Array.Copy(pdu, response, 5);
            return 0;
        }

        private byte WriteMultipleRegisters(byte[] pdu, out byte[] response)
        {
            response = null;
            if (pdu.Length < 6)
                return IllegalDataValue;
            int address = Word(pdu, 1);
            int quantity = Word(pdu, 3);
            int byteCount = pdu[5];
            if (quantity < 1 || quantity > 123 || byteCount != quantity * 2 || pdu.Length != 6 + byteCount)
                return IllegalDataValue;
            if (!InTable(address, quantity, _HoldingRegisters.Length))
                return IllegalDataAddress;

            for (int i = 0; i < quantity; i++)
            {
                _HoldingRegisters[address + i] = (ushort)Word(pdu, 6 + i * 2);
            }
            response = new byte[5];
            Array.Copy(pdu, response, 5);
            return 0;
        }

        #endregion
    }
}
