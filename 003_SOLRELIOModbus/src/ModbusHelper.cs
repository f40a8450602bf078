using System;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Checksums and conversions between RTU bytes, big-endian numbers and ASCII hex characters.
    /// </summary>
    public static class ModbusHelper
    {
        private const string HexDigits = "0123456789ABCDEF";

        /// <summary>
        /// The CRC-16 of the bytes with its two bytes swapped: callers append the result high byte
        /// first and read a received checksum big-endian, and the wire carries the CRC low byte
        /// first.
        /// </summary>
        public static int ModbusComputeRTUCRC(byte[] data, int offset, int count)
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
            return ((crc & 0xFF) << 8) | (crc >> 8);
        }

        /// <summary>
        /// The LRC of the bytes the hex characters stand for: the two's complement of their sum.
        /// </summary>
        public static int ModbusComputeASCIILRC(byte[] asciiHex, int offset, int count)
        {
            int sum = 0;
            for (int i = offset; i + 1 < offset + count; i += 2)
            {
                sum += ConvertASCIIToByte(asciiHex, i, 2);
            }
            return (-sum) & 0xFF;
        }

        /// <summary>
        /// The bytes as one big-endian number.
        /// </summary>
        public static int ConvertRtuToInt(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = offset; i < offset + count; i++)
            {
                value = (value << 8) | data[i];
            }
            return value;
        }

        /// <summary>
        /// Two upper-case hex characters per byte.
        /// </summary>
        public static byte[] ConvertRtuToAscii(byte[] data, int offset, int count)
        {
            byte[] ascii = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                ascii[2 * i] = (byte)HexDigits[data[offset + i] >> 4];
                ascii[2 * i + 1] = (byte)HexDigits[data[offset + i] & 0x0F];
            }
            return ascii;
        }

        /// <summary>
        /// The bytes that count hex characters stand for (none for a count below two).
        /// </summary>
        public static byte[] ConvertAsciiToRtu(byte[] data, int offset, int count)
        {
            byte[] rtu = new byte[Math.Max(0, count) / 2];
            for (int i = 0; i < rtu.Length; i++)
            {
                rtu[i] = ConvertASCIIToByte(data, offset + 2 * i, 2);
            }
            return rtu;
        }

        /// <summary>
        /// The number that count hex characters stand for, cut to a byte.
        /// </summary>
        public static byte ConvertASCIIToByte(byte[] data, int offset, int count)
        {
            return (byte)ConvertASCIIToInt(data, offset, count);
        }

        /// <summary>
        /// The number that count hex characters stand for.
        /// </summary>
        public static int ConvertASCIIToInt(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = offset; i < offset + count; i++)
            {
                int digit = HexDigits.IndexOf(char.ToUpperInvariant((char)data[i]));
                if (digit < 0)
                {
                    throw new FormatException("Not a hex character: " + (char)data[i]);
                }
                value = (value << 4) | digit;
            }
            return value;
        }
    }
}
