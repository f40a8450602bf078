/*
 * Serializes a ModbusFrame into a write request. It writes the slave address, function code and a
 * 16-bit starting address, then a body chosen by function code. A 16-bit CRC over everything
 * before it comes last, high byte first. Function codes other than the four write functions throw
 * NotImplementedException before any CRC is computed.
 */
using System;
using System.IO;
using System.Linq;

using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    public class ModbusWriteRequestMessageBuilder : IModbusMessageBuilder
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
            memStream.WriteByte((byte)(frame.Address & 0xFF));
            
            // Single-item writes copy Data unchanged, so Data carries the encoded value itself.
            // Multi-item writes put the quantity and a one-byte byte count before Data.
            switch (frame.FunctionCode)
            {
                case ModbusFunction.WriteSingleCoil:
                case ModbusFunction.WriteSingleRegister:
                    {
                        memStream.Write(frame.Data, 0, frame.Data.Length);
                        break;
                    }
                case ModbusFunction.WriteMultipleCoil:
                case ModbusFunction.WriteMultipleRegister:
                    {
                        memStream.WriteByte((byte)(frame.Quantity >> 8));
                        memStream.WriteByte((byte)(frame.Quantity & 0xFF));
                        // The cast means a Data length above 255 wraps. For example, 4 registers
                        // give quantity 4 and a byte count of 8.
                        memStream.WriteByte((byte)frame.Data.Length);
                        memStream.Write(frame.Data, 0, frame.Data.Length);
                        break;
                    }
                default:
                    {
                        throw new NotImplementedException(string.Format("Modbus function {0} code not implemented", frame.FunctionCode));
                    }
            }

            // The array is taken before the CRC bytes are appended, so the CRC covers only the
            // header and body.
            int tempCRC_Value = ModbusHelper.ModbusComputeRTUCRC(memStream.ToArray(), 0, (int)memStream.Length);
            tempCRC_Value &= 0xFFFF;
            memStream.WriteByte((byte)(tempCRC_Value >> 8));
            memStream.WriteByte((byte)(tempCRC_Value & 0xFF));

            return memStream.ToArray();

        }
    }
}
