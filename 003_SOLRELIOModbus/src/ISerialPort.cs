using System;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The serial port a serial channel master talks through: its line settings, changed between
    /// BeginCommStateUpdate and CompleteCommStateUpdate, and its byte I/O.
    /// </summary>
    public interface ISerialPort
    {
        UInt32 BaudRate { get; set; }

        byte ByteSize { get; set; }

        byte Parity { get; set; }

        byte StopBits { get; set; }

        bool IsClosed { get; }

        bool BeginCommStateUpdate();

        bool CompleteCommStateUpdate();

        bool Purge();

        int ReadBufferQueueLength();

        int Read(byte[] buffer, int index, int count);

        void Write(byte[] buffer, int offset, int count);

        void Close();
    }
}
