// Stand-in for a Modbus slave device: the serial line of the simulated slave used by tests and
// tries of the Modbus master (003). A pseudo-terminal pair made through libc (posix_openpt,
// grantpt, unlockpt, ptsname); the slave serves the master side and the Modbus master opens the
// slave side (/dev/pts/N) as its serial port. The slave side is set raw (no echo, no CR/LF
// mapping) through the stand-in serial port, which this class holds open on it.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SerialPortStandIn;

namespace ModbusSlaveSimulator
{
    internal class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 0x2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 0x1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int posix_openpt(int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern int grantpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlockpt(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr ptsname(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int poll([In, Out] PollFd[] fds, UIntPtr count, int timeout);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buffer, UIntPtr count);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buffer, UIntPtr count);

        private PtySerialPort _SlaveKeep;

        private PseudoTerminal()
        {
            MasterFd = -1;
        }

        public int MasterFd { get; private set; }

        public string SlavePath { get; private set; }

        /// <summary>
        /// Creates a raw pty pair. The slave side is also held open here, so that the master side
        /// keeps working while the Modbus master opens and closes its port.
        /// </summary>
        public static PseudoTerminal Open()
        {
            var terminal = new PseudoTerminal();
            try
            {
                terminal.MasterFd = Check(posix_openpt(O_RDWR | O_NOCTTY), "posix_openpt");
                Check(grantpt(terminal.MasterFd), "grantpt");
                Check(unlockpt(terminal.MasterFd), "unlockpt");
                IntPtr name = ptsname(terminal.MasterFd);
                if (name == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "ptsname failed");
                terminal.SlavePath = Marshal.PtrToStringAnsi(name);
                terminal._SlaveKeep = new PtySerialPort(terminal.SlavePath);
                if (!terminal._SlaveKeep.BeginCommStateUpdate() || !terminal._SlaveKeep.CompleteCommStateUpdate())
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "cannot set " + terminal.SlavePath + " raw");
                return terminal;
            }
            catch
            {
                terminal.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Waits up to timeout milliseconds for data; true when there is some to read.
        /// </summary>
        public static bool WaitForData(int fd, int timeout)
        {
            var fds = new[] { new PollFd { Fd = fd, Events = POLLIN } };
            int result = poll(fds, (UIntPtr)1, timeout);
            return result > 0 && (fds[0].Revents & POLLIN) != 0;
        }

        /// <summary>
        /// Reads what is available (at most buffer.Length bytes); -1 on error.
        /// </summary>
        public static int Read(int fd, byte[] buffer)
        {
            return (int)read(fd, buffer, (UIntPtr)buffer.Length);
        }

        public static void Write(int fd, byte[] data)
        {
            int offset = 0;
            while (offset < data.Length)
            {
                byte[] rest = offset == 0 ? data : SubArray(data, offset);
                int written = (int)write(fd, rest, (UIntPtr)rest.Length);
                if (written < 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "write failed");
                offset += written;
            }
        }

        public static void Close(int fd)
        {
            if (fd >= 0)
                close(fd);
        }

        private static byte[] SubArray(byte[] data, int offset)
        {
            var rest = new byte[data.Length - offset];
            Array.Copy(data, offset, rest, 0, rest.Length);
            return rest;
        }

        private static int Check(int result, string call)
        {
            if (result < 0)
                throw new Win32Exception(Marshal.GetLastWin32Error(), call + " failed");
            return result;
        }

        public void Dispose()
        {
            if (_SlaveKeep != null)
                _SlaveKeep.Close();
            Close(MasterFd);
            MasterFd = -1;
        }
    }
}
