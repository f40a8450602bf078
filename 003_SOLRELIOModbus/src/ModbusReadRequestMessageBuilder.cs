/*
 * Serializes a ModbusFrame into a read request of slave address, function code, a 16-bit starting
 * address and a 16-bit quantity, each sent high byte first. A 16-bit CRC over those six bytes
 * follows.
 */
using System.IO;
using System.Linq;

using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    public class ModbusReadRequestMessageBuilder: IModbusMessageBuilder
    {
        /// <summary>
        /// Builds the message.
        /// </summary>
        /// <param name="frame">The frame.</param>
        /// <returns></returns>
        public byte[] BuildMessage(ModbusFrame frame)
        {
            Guard.ArgumentNotNull(frame, "frame");

            MemoryStream memStream = new MemoryStream();
            memStream.WriteByte(frame.SlaveAddress);
            memStream.WriteByte(frame.FunctionCode);

            // Starting address of the holding registers
            memStream.WriteByte((byte)(frame.Address >> 8));
            // Address 0x0102 is written as 0x01 then 0x02. The byte casts keep only the low 16
            // bits.
            memStream.WriteByte((byte)(frame.Address & 0xFF));

            // Number of holding registers to read	
            memStream.WriteByte((byte)(frame.Quantity >> 8));
            memStream.WriteByte((byte)(frame.Quantity & 0xFF));

            int tempCRC_Value = ModbusHelper.ModbusComputeRTUCRC(memStream.ToArray(), 0, (int)memStream.Length);
            // The mask keeps the low 16 bits of the CRC, which are written high byte first.
            tempCRC_Value &= 0xFFFF;
	        memStream.WriteByte((byte)(tempCRC_Value >> 8));
            memStream.WriteByte((byte)(tempCRC_Value & 0xFF));

            return memStream.ToArray();

        }
    }
}
