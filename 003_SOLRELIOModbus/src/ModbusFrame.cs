/*
 * Holds the fields of one Modbus frame: slave address, function code, starting address, quantity,
 * data bytes, checksum and error details. It also carries packed and unpacked byte buffers. Every
 * member is a plain get and set with no encoding, decoding or validation of its own.
 */
using System;
using System.Linq;
using System.Text;

namespace SOLRELIO.Modbus
{
    public class ModbusFrame
    {
        private byte _SlaveAddress = 0x00;
        private byte _FunctionCode = 0x00;
        private byte _DataCount = 0x00;
        private byte[] _Data;
        private int _CheckSum = 0x00;
        private Int16 _Quantity;
        private byte _ErrorCode;
        private Int16 _Address;
        private byte[] m_UnpackedData = null;
        private byte[] m_PackedData = null;
        private Boolean _ErrorFrame;
        public ModbusFrame()
        { }
        /// <summary>
        /// Request shape: the data, data count, checksum, error code, error flag and both buffers
        /// stay at their defaults.
        /// </summary>
        public ModbusFrame(byte slaveAddress, byte functionCode, Int16 startingAddress, Int16 quantity)
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
            Address = startingAddress;
            Quantity = quantity;
        }
        /// <summary>
        /// Response shape: sets every field except the checksum and the packed and unpacked
        /// buffers.
        /// </summary>
        public ModbusFrame(byte slaveAddress, byte functionCode, Int16 startingAddress, byte dataCount, byte[] data, Int16 quantity, byte errorCode, Boolean frameError)
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
            Address = startingAddress;
            DataCount = dataCount;
            Data = data;
            Quantity = quantity;
            ErrorCode = errorCode;
            IsErrorFrame = frameError;
        }
        public Int16 Quantity
        {
            get { return _Quantity; }
            set { _Quantity = value; }
        }

        /// <summary>
        /// Stored as Int16, so a register address above 32767 appears negative; for example, 40001
        /// is held as -25535.
        /// </summary>
        public Int16 Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        /// <summary>
        /// Nothing in this class fills PackedData or UnpackedData; they hold whatever byte arrays
        /// callers assign.
        /// </summary>
        public byte[] PackedData
        {
            get
            {
                return m_PackedData;
            }
            set { m_PackedData = value; }
        }

        public byte[] UnpackedData
        {
            get
            {
                return m_UnpackedData;
            }
            set { m_UnpackedData = value; }
        }
        public byte SlaveAddress
        {
            get { return _SlaveAddress; }
            set { _SlaveAddress = value; }
        }

        public byte FunctionCode
        {
            get { return _FunctionCode; }
            set { _FunctionCode = value; }
        }
        public byte DataCount
        {
            get { return _DataCount; }
            set { _DataCount = value; }
        }
        public byte[] Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
        public int CheckSum
        {
            get { return _CheckSum; }
            set { _CheckSum = value; }
        }
        public Boolean IsErrorFrame
        {
            get { return _ErrorFrame; }
            set { _ErrorFrame = value; }
        }
        public byte ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        /// <summary>
        /// Prints only the slave address, function code and start address, one per line; quantity,
        /// data and error fields are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Slave Address: " + SlaveAddress.ToString());
            builder.AppendLine();
            builder.Append("Function Code: " + FunctionCode.ToString());
            builder.AppendLine();
            builder.Append("Start Address: " + Address.ToString());
            return builder.ToString();
        }
        
    }
}
