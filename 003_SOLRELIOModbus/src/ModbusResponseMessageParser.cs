using System;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Parses a reply from its slave address on (a trailing RTU checksum is not looked at). An
    /// exception reply gives the request's function code with IsErrorFrame and ErrorCode set;
    /// a read reply gives its data bytes, a single write its address and value, a multiple
    /// write its address and quantity.
    /// </summary>
    public class ModbusResponseMessageParser : IModbusMessageParser
    {
        public ModbusFrame Parse(byte[] data)
        {
            ModbusFrame frame = new ModbusFrame();
            frame.SlaveAddress = data[0];
            frame.FunctionCode = (byte)(data[1] & 0x7F);
            if ((data[1] & 0x80) != 0)
            {
                frame.IsErrorFrame = true;
                frame.ErrorCode = data[2];
                return frame;
            }
            switch (frame.FunctionCode)
            {
                case ModbusFunctionCode.ReadCoils:
                case ModbusFunctionCode.ReadDiscreteInputs:
                case ModbusFunctionCode.ReadHoldingRegisters:
                case ModbusFunctionCode.ReadInputRegisters:
                    frame.DataCount = data[2];
                    frame.Data = new byte[frame.DataCount];
                    Array.Copy(data, 3, frame.Data, 0, frame.DataCount);
                    break;
                case ModbusFunctionCode.WriteSingleCoil:
                case ModbusFunctionCode.WriteSingleRegister:
                    frame.Address = (short)ModbusHelper.ConvertRtuToInt(data, 2, 2);
                    frame.DataCount = 2;
                    frame.Data = new byte[] { data[4], data[5] };
                    break;
                case ModbusFunctionCode.WriteMultipleCoils:
                case ModbusFunctionCode.WriteMultipleRegisters:
                    frame.Address = (short)ModbusHelper.ConvertRtuToInt(data, 2, 2);
                    frame.Quantity = (short)ModbusHelper.ConvertRtuToInt(data, 4, 2);
                    break;
                default:
                    throw new NotImplementedException(string.Format("Modbus function {0} code not implemented", frame.FunctionCode));
            }
            return frame;
        }
    }
}
