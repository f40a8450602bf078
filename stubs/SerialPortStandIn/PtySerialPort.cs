// Stand-in for 003's Windows serial port (ModbusSerialPort, which calls kernel32): an ISerialPort
// on a Linux terminal device, for example the /dev/pts/N side of a pseudo-terminal, through libc
// (open, tcgetattr/cfmakeraw/cfsetspeed/tcsetattr, ioctl FIONREAD, tcflush, read, write, close).
// Select it with the connection property
// SERIAL_PORT_TYPE = "SerialPortStandIn.PtySerialPort, SerialPortStandIn".
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SOLRELIO.Modbus;

namespace SerialPortStandIn
{
    public class PtySerialPort : ISerialPort
    {
        private const int O_RDWR = 0x2;
        private const int O_NOCTTY = 0x100;
        private const int TCSANOW = 0;
        private const int TCIOFLUSH = 2;
        private const uint FIONREAD = 0x541B;
        // struct termios: c_iflag, c_oflag, c_cflag, c_lflag (4 bytes each), c_line, c_cc[32], speeds
        private const int CFlagOffset = 8;
        private const int CSIZE = 0x30, CS5 = 0x00, CSTOPB = 0x40, PARENB = 0x100, PARODD = 0x200;

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, byte[] termios);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int optionalActions, byte[] termios);

        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);

        [DllImport("libc", SetLastError = true)]
        private static extern int cfsetspeed(byte[] termios, uint speed);

        [DllImport("libc", SetLastError = true)]
        private static extern int ioctl(int fd, UIntPtr request, out int value);

        [DllImport("libc", SetLastError = true)]
        private static extern int tcflush(int fd, int queueSelector);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, UIntPtr count);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buffer, UIntPtr count);

        private int _Fd;
        private readonly byte[] _Termios = new byte[256];

        public PtySerialPort(string fileName)
        {
            _Fd = open(fileName, O_RDWR | O_NOCTTY);
            if (_Fd < 0)
                throw new Win32Exception(Marshal.GetLastWin32Error(), "cannot open " + fileName);
            BaudRate = 9600;
            ByteSize = 8;
        }

        public uint BaudRate { get; set; }

        public byte ByteSize { get; set; }

        /// <summary>0 none, 1 odd, 2 even (as the Win32 DCB).</summary>
        public byte Parity { get; set; }

        /// <summary>0 one stop bit, otherwise two (as the Win32 DCB).</summary>
        public byte StopBits { get; set; }

        public bool IsClosed
        {
            get { return _Fd < 0; }
        }

        public bool BeginCommStateUpdate()
        {
            return tcgetattr(_Fd, _Termios) == 0;
        }

        /// <summary>
        /// Sets the line raw with the baud rate, data bits, parity and stop bits.
        /// </summary>
        public bool CompleteCommStateUpdate()
        {
            cfmakeraw(_Termios);
            int cflag = BitConverter.ToInt32(_Termios, CFlagOffset) & ~(CSIZE | CSTOPB | PARENB | PARODD);
            // ByteSize is clamped to 5 through 8, so a Win32 DCB value of 4 gives 5 data bits here
            // and anything above 8 gives 8.
            cflag |= CS5 + ((Math.Max(5, Math.Min(8, (int)ByteSize)) - 5) << 4);
            // Every Parity value other than 0 and 1 gives even parity here, so the Win32 DCB's
            // mark (3) and space (4) parity are not kept.
            if (Parity != 0) cflag |= PARENB | (Parity == 1 ? PARODD : 0);
            // Any nonzero StopBits gives two stop bits, including the Win32 DCB's 1, which there
            // means one and a half.
            if (StopBits != 0) cflag |= CSTOPB;
            BitConverter.GetBytes(cflag).CopyTo(_Termios, CFlagOffset);
            return cfsetspeed(_Termios, BaudRate) == 0 && tcsetattr(_Fd, TCSANOW, _Termios) == 0;
        }

        public bool Purge()
        {
            return tcflush(_Fd, TCIOFLUSH) == 0;
        }

        public int ReadBufferQueueLength()
        {
            int count;
            if (ioctl(_Fd, new UIntPtr(FIONREAD), out count) != 0)
                throw new Win32Exception(Marshal.GetLastWin32Error(), "ioctl FIONREAD failed");
            return count;
        }

        public int Read(byte[] buffer, int index, int count)
        {
            byte[] data = new byte[count];
            long done = (long)read(_Fd, data, new UIntPtr((uint)count));
            if (done < 0)
                throw new Win32Exception(Marshal.GetLastWin32Error(), "read failed");
            Array.Copy(data, 0, buffer, index, done);
            return (int)done;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            byte[] data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            int sent = 0;
            while (sent < count)
            {
                byte[] rest = sent == 0 ? data : new byte[count - sent];
                if (sent != 0) Array.Copy(data, sent, rest, 0, rest.Length);
                long done = (long)write(_Fd, rest, new UIntPtr((uint)rest.Length));
                if (done < 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "write failed");
                sent += (int)done;
            }
        }

        public void Close()
        {
            if (_Fd >= 0)
            {
                close(_Fd);
                _Fd = -1;
            }
        }
    }
}
