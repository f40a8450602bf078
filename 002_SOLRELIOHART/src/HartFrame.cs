using System;

namespace SOLRELIO.HART
{
    /// <summary>
    /// HART link-layer frame: preambles, delimiter (0x02/0x82 master to slave, 0x06/0x86 slave to
    /// master), a one-byte polling address or a five-byte unique address with the master bit,
    /// command, byte count, data and the XOR check byte. Pack gives a master request with five
    /// preambles; Unpack reads a reply, with or without preambles, and leaves in Data the two
    /// status bytes (response code, device status) followed by the payload.
    /// </summary>
    public class HartFrame
    {
        public const byte Preamble = 0xFF;
        public const int PreambleCount = 5;
        private const byte MasterBit = 0x80;

        public byte Command { get; set; }
        public HartFrameType FrameType { get; set; }
        public HartDelimiter Delimiter { get; set; }
        public byte PollingAddress { get; set; }
        public byte ManufactureID { get; set; }
        public long DeviceID { get; set; }
        public HartMasterType MasterType { get; set; }
        public byte[] Data { get; set; }

        public byte[] Pack(HartMasterType masterType)
        {
            byte[] data = Data ?? new byte[0];
            byte master = masterType == HartMasterType.PrimaryMaster ? MasterBit : (byte)0;
            byte[] address;
            if (FrameType == HartFrameType.Short)
            {
                address = new byte[] { (byte)(master | (PollingAddress & 0x3F)) };
            }
            else
            {
                address = new byte[] { (byte)(master | (ManufactureID & 0x3F)),
                    (byte)(DeviceID >> 24), (byte)(DeviceID >> 16), (byte)(DeviceID >> 8), (byte)DeviceID };
            }

            byte[] buffer = new byte[PreambleCount + 1 + address.Length + 2 + data.Length + 1];
            int offset = 0;
            for (; offset < PreambleCount; offset++)
            {
                buffer[offset] = Preamble;
            }
            buffer[offset++] = (byte)Delimiter;
            Array.Copy(address, 0, buffer, offset, address.Length);
            offset += address.Length;
            buffer[offset++] = Command;
            buffer[offset++] = (byte)data.Length;
            Array.Copy(data, 0, buffer, offset, data.Length);
            offset += data.Length;
            buffer[offset] = CheckByte(buffer, PreambleCount, offset - PreambleCount);
            return buffer;
        }

        public void Unpack(byte[] buffer)
        {
            Data = null;
            int offset = 0;
            while (offset < buffer.Length && buffer[offset] == Preamble)
            {
                offset++;
            }
            if (offset >= buffer.Length)
            {
                return;
            }
            Delimiter = (HartDelimiter)buffer[offset++];
            FrameType = ((byte)Delimiter & (byte)HartDelimiter.LongFrameMask) != 0 ? HartFrameType.Long : HartFrameType.Short;
            int addressLength = FrameType == HartFrameType.Long ? 5 : 1;
            if (buffer.Length < offset + addressLength + 2)
            {
                return;
            }
            MasterType = (buffer[offset] & MasterBit) != 0 ? HartMasterType.PrimaryMaster : HartMasterType.SecondaryMaster;
            if (FrameType == HartFrameType.Short)
            {
                PollingAddress = (byte)(buffer[offset] & 0x3F);
            }
            else
            {
                ManufactureID = (byte)(buffer[offset] & 0x3F);
                DeviceID = ((long)buffer[offset + 1] << 24) | ((long)buffer[offset + 2] << 16) | ((long)buffer[offset + 3] << 8) | buffer[offset + 4];
            }
            offset += addressLength;
            Command = buffer[offset++];
            int count = Math.Min(buffer[offset++], buffer.Length - offset);
            Data = new byte[count];
            Array.Copy(buffer, offset, Data, 0, count);
        }

        /// <summary>
        /// XOR of count bytes from start: the check byte that ends a frame.
        /// </summary>
        public static byte CheckByte(byte[] buffer, int start, int count)
        {
            byte check = 0;
            for (int i = start; i < start + count; i++)
            {
                check ^= buffer[i];
            }
            return check;
        }
    }
}
