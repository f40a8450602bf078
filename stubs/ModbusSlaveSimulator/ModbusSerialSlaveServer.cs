// Stand-in for a Modbus slave device: the serial (RTU or ASCII) side of the simulated slave used by
// tests and tries of the Modbus master (003).
// RTU: slave address, PDU, CRC-16 (polynomial 0xA001, initial 0xFFFF) sent low byte first; a frame
// ends by its known length or by a silence on the line. ASCII: ':' then the address, PDU and LRC
// (two's complement of the byte sum) as upper-case hex pairs, then CR LF.
// Frames with a bad CRC/LRC or for another slave address get no answer; address 0 is a broadcast
// (done, not answered).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace ModbusSlaveSimulator
{
    internal class ModbusSerialSlaveServer : IDisposable
    {
        /// <summary>
        /// Silence (ms) that ends an RTU frame whose length the function code does not tell.
        /// </summary>
        private const int SilenceTimeout = 30;

        private readonly SimulatedModbusSlave _Slave;
        private readonly int _Fd;
        private readonly ModbusSerialMode _Mode;
        private readonly IDisposable _Terminal;
        private readonly Thread _Thread;
        private readonly List<byte> _Buffer = new List<byte>();
        private volatile bool _Stopping;

        public ModbusSerialSlaveServer(SimulatedModbusSlave slave, int fd, ModbusSerialMode mode, IDisposable terminal)
        {
            _Slave = slave;
            _Fd = fd;
            _Mode = mode;
            _Terminal = terminal;
            _Thread = new Thread(Run) { IsBackground = true, Name = "Modbus " + mode + " slave" };
            _Thread.Start();
        }

        private void Run()
        {
            var chunk = new byte[512];
            while (!_Stopping)
            {
                if (PseudoTerminal.WaitForData(_Fd, SilenceTimeout))
                {
                    int count = PseudoTerminal.Read(_Fd, chunk);
                    if (count <= 0)
                    {
                        Thread.Sleep(SilenceTimeout);
                        continue;
                    }
                    for (int i = 0; i < count; i++)
                        _Buffer.Add(chunk[i]);
                    if (_Mode == ModbusSerialMode.Rtu)
                        TakeRtuFrames();
                    else
                        TakeAsciiFrames();
                }
                else if (_Mode == ModbusSerialMode.Rtu && _Buffer.Count > 0)
                {
                    // Silence on the line: what was received is one frame, whatever its length.
                    byte[] frame = _Buffer.ToArray();
                    _Buffer.Clear();
                    if (frame.Length >= 4 && Crc16(frame, 0, frame.Length - 2) == ReadCrc(frame, frame.Length - 2))
                        Answer(frame[0], SubArray(frame, 1, frame.Length - 3));
                }
            }
        }

        #region RTU

        /// <summary>
        /// Answers each complete frame whose length the function code tells and whose CRC is right.
        /// </summary>
        private void TakeRtuFrames()
        {
            while (true)
            {
                int length = ExpectedRtuLength();
                if (length < 0 || _Buffer.Count < length)
                    return;
                byte[] frame = _Buffer.GetRange(0, length).ToArray();
                if (Crc16(frame, 0, length - 2) != ReadCrc(frame, length - 2))
                    return; // left for the silence rule
                _Buffer.RemoveRange(0, length);
                Answer(frame[0], SubArray(frame, 1, length - 3));
            }
        }

        private int ExpectedRtuLength()
        {
            if (_Buffer.Count < 2)
                return -1;
            switch (_Buffer[1])
            {
                case 0x01:
                case 0x02:
                case 0x03:
                case 0x04:
                case 0x05:
                case 0x06:
                    return 8;
                case 0x0F:
                case 0x10:
                    return _Buffer.Count < 7 ? -1 : 9 + _Buffer[6];
                default:
                    return -1;
            }
        }

        private static int ReadCrc(byte[] frame, int offset)
        {
            return frame[offset] | (frame[offset + 1] << 8);
        }

        public static int Crc16(byte[] data, int offset, int count)
        {
            int crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }

        #endregion

        #region ASCII

        /// <summary>
        /// Answers each ':' ... CR LF frame whose hex decodes and whose LRC is right.
        /// </summary>
        private void TakeAsciiFrames()
        {
            while (true)
            {
                int start = _Buffer.IndexOf((byte)':');
                if (start < 0)
                {
                    _Buffer.Clear();
                    return;
                }
                _Buffer.RemoveRange(0, start);
                int end = -1;
                for (int i = 1; i + 1 < _Buffer.Count; i++)
                {
                    if (_Buffer[i] == 0x0D && _Buffer[i + 1] == 0x0A)
                    {
                        end = i;
                        break;
                    }
                }
                if (end < 0)
                    return;
                string hex = Encoding.ASCII.GetString(_Buffer.GetRange(1, end - 1).ToArray());
                _Buffer.RemoveRange(0, end + 2);

                byte[] frame = FromHex(hex);
                if (frame == null || frame.Length < 3)
                    continue;
                int sum = 0;
                foreach (byte b in frame)
                    sum += b;
                if ((sum & 0xFF) != 0)
                    continue;
                Answer(frame[0], SubArray(frame, 1, frame.Length - 2));
            }
        }

        private static byte[] FromHex(string hex)
        {
            if (hex.Length % 2 != 0)
                return null;
            var data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                int high = HexValue(hex[i * 2]);
                int low = HexValue(hex[i * 2 + 1]);
                if (high < 0 || low < 0)
                    return null;
                data[i] = (byte)((high << 4) | low);
            }
            return data;
        }

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            return -1;
        }

        public static int Lrc(byte[] data, int offset, int count)
        {
            int sum = 0;
            for (int i = offset; i < offset + count; i++)
                sum += data[i];
            return (-sum) & 0xFF;
        }

        #endregion

        /// <summary>
        /// Processes a request PDU for the given slave address and sends the answer in this line's
        /// framing, unless the request is for another slave or is a broadcast.
        /// </summary>
        private void Answer(byte address, byte[] pdu)
        {
            if (pdu.Length == 0 || !_Slave.IsAddressedTo(address, false))
                return;
            byte[] responsePdu = _Slave.ProcessPdu(pdu);
            if (address == 0)
                return;

            var body = new byte[responsePdu.Length + 1];
            body[0] = address;
            Array.Copy(responsePdu, 0, body, 1, responsePdu.Length);

            byte[] reply;
            if (_Mode == ModbusSerialMode.Rtu)
            {
                int crc = Crc16(body, 0, body.Length);
                reply = new byte[body.Length + 2];
                Array.Copy(body, reply, body.Length);
                reply[body.Length] = (byte)(crc & 0xFF);
                reply[body.Length + 1] = (byte)(crc >> 8);
            }
            else
            {
                var text = new StringBuilder(":");
                foreach (byte b in body)
                    text.Append(b.ToString("X2"));
                text.Append(Lrc(body, 0, body.Length).ToString("X2"));
                text.Append("\r\n");
                reply = Encoding.ASCII.GetBytes(text.ToString());
            }
            PseudoTerminal.Write(_Fd, reply);
        }

        private static byte[] SubArray(byte[] data, int offset, int count)
        {
            var part = new byte[count];
            Array.Copy(data, offset, part, 0, count);
            return part;
        }

        public void Dispose()
        {
            _Stopping = true;
            _Thread.Join(1000);
            _Terminal.Dispose();
        }
    }
}
