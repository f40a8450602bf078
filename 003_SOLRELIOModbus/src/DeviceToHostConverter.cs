using System;
using System.IO;
using System.Text;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// DeviceToHostConverter contains Modbus data source object.
    /// It will be used to get information from the configuration or any other datasource.
    /// </summary>
    public class DeviceToHostConverter
    {
        /// <summary>
        /// Set once by the constructor; the float converter's Initialize reads through it, so it
        /// must be usable before Initialize is called.
        /// </summary>
        protected IModbusDataSource m_DataSource;

        public DeviceToHostConverter(IModbusDataSource dataSource)
        {
            m_DataSource = dataSource;
        }

        /// <summary>
        /// Base hook that does nothing; only the float converter overrides it, and its Convert
        /// depends on that override having run first.
        /// </summary>
        public virtual void Initialize()
        {
        }

    }

    /// <summary>
    /// Device To Host Float Converter is for the "Float" datatype. 
    /// It will initialize the floating point Byte order place and store it a private variable
    /// Convert the Input Data to a Float Value.
    /// </summary>
    public class DeviceToHostFloatConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        protected int _FloatByteOrder;
        protected UInt32[] _FloatByteOrders;

        public DeviceToHostFloatConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Must run before Convert, because Convert indexes _FloatByteOrders, which stays null
        /// until this method fills it.
        /// </summary>
        public override void Initialize()
        {
            //Index of configured floating byte order to byte mappings. 
            _FloatByteOrders = new UInt32[] { 0x00010203, 0x02030001, 0x01000302, 0x03020100 };
            
            // The byte order code is read from the device itself through the data source, so
            // Initialize needs a working connection.
            ModbusCommandDefinition modbusCommandDefinition = m_DataSource.ModbusConfiguration.GetDataItemDefinition("FloatingPointByteOrderCode");
            ModbusItem floatByteOrder = new ModbusItem(modbusCommandDefinition);
            SOLRELIO.Common.DiagnosticInfo diagnosticInfo = null;
            ModbusItemValueResult result = null;
            SOLRELIO.Common.StatusCode statusCode = m_DataSource.Read(new SOLRELIO.Common.OperationContext(), floatByteOrder, out result, out diagnosticInfo);
            // On a failed read _FloatByteOrder keeps its default of zero, which selects the first
            // mapping in the table.
            if (SOLRELIO.Common.StatusCode.IsGood(statusCode))
            {
                if (result.Value != null)
                {
                    // The raw register bytes are decoded by the converter configured for the
                    // order-code item, and that converter replaces result.Value with the typed
                    // value.
                    IDeviceToHostConverter converter = (IDeviceToHostConverter)m_DataSource.GetDeviceToHostConvertor(floatByteOrder.Tag.DeviceToHostConverter);
                    MemoryStream ms = new MemoryStream(result.Value as byte[]);
                    converter.Convert(ms, ref result);
                }
                // The code must land in 0 to 3, the number of table entries; any other value makes
                // Convert throw IndexOutOfRangeException.
                _FloatByteOrder = System.Convert.ToInt32(result.Value);
            }

        }

        public void Convert(System.IO.MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            Byte[] tempBytes = new Byte[4];
            // Each byte of the mapping is the slot that the next stream byte goes into, lowest
            // byte first. With 0x03020100, stream bytes go to slots 0, 1, 2, 3 in order, so they
            // are kept as received.
            UInt32 mapping = _FloatByteOrders[_FloatByteOrder];
            tempBytes[mapping & 0xFF] = (Byte)messageStream.ReadByte();
            tempBytes[((mapping >> 8) & 0xFF)] = (Byte)messageStream.ReadByte();
            tempBytes[((mapping >> 16) & 0xFF)] = (Byte)messageStream.ReadByte();
            tempBytes[((mapping >> 24) & 0xFF)] = (Byte)messageStream.ReadByte();
            // BitConverter reads the four slots in host byte order, so the mapping chosen decides
            // which stream byte becomes the least significant.
            dataItem.Value = BitConverter.ToSingle(tempBytes, 0);
        }
    }

    /// <summary>
    /// this is for the "Bool" Datatype.
    /// This Convert the Input Data to a non-zero value as the server is unable
    /// to send a bool value. 
    /// non-zero value = true and zero value = false
    /// </summary>
    public class DeviceToHostBoolConverter : DeviceToHostConverter, IDeviceToHostConverter
    {

        public DeviceToHostBoolConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(System.IO.MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            int tmpValue = messageStream.ReadByte();
            // ReadByte returns -1 at the end of the stream. That is only logged, and -1 then
            // counts as true below.
            if (tmpValue < 0)
            {
                Log.Error("Device return negative value for " + dataItem.Tag.Name + " coil value = " + tmpValue.ToString());
            }
            // Any nonzero byte is true. Only the first byte is looked at; the rest of the stream
            // is ignored.
            bool value = (tmpValue == 0) ? false : true;

            dataItem.Value = value;
        }
    }

    /// <summary>
    /// This is for the "Byte" datatype.
    /// This Converts the Input Data to a byte according to the Host Machines Endianess.
    /// </summary>
    public class DeviceToHostByteConverter : DeviceToHostConverter, IDeviceToHostConverter
    {

        public DeviceToHostByteConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(System.IO.MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            // At the end of the stream ReadByte's -1 casts to 255 rather than failing.
            byte val = (byte)messageStream.ReadByte();
            dataItem.Value = val;
        }
    }

    /// <summary>
    /// For the "Int16" Datatype, this will Convert the Input Data to 2 bytes
    /// according to the Host Machines Endianess.
    /// </summary>
    public class DeviceToHostInt16Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostInt16Converter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(System.IO.MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            Int16 value = 0;
            for (int i = 0; i < 2; i++)
            {
                // Big-endian assembly: bytes 0x12, 0x34 give 0x1234. A first byte of 0x80 or more
                // makes the result negative.
                value = (Int16)(value << 8);
                // This casts the read result to Int16 instead of byte, so -1 at the end of the
                // stream becomes 0xFFFF and overwrites the bits already shifted in.
                value = (Int16)(value | (Int16)messageStream.ReadByte());
            }
            dataItem.Value = value;
        }
    }

    /// <summary>
    /// DeviceToHostInt24Converter convert the input value of the device to 3 bytes according to host byte order.
    /// For the "Int24" Datatype, this will Convert the Input Data to 3 bytes
    /// according to the Host Machines Endianess.      
    /// </summary>
    public class DeviceToHostInt24Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostInt24Converter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(System.IO.MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            Int32 value = 0;
            for (int i = 0; i < 3; i++)
            {
                // Big-endian into an Int32, sign-extended after the loop: bytes 0xFF, 0xFF, 0xFF
                // give -1.
                value = (Int32)(value << 8);
                value = (Int32)(value | (byte)messageStream.ReadByte());
            }
            value = (value << 8) >> 8;
            dataItem.Value = value;
        }
    }

    /// <summary>
    /// For the "Int32" Datatype, this will Convert the Input Data to 4 bytes
    /// according to the Host Machines Endianess.    
    /// </summary>
    public class DeviceToHostInt32Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostInt32Converter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(System.IO.MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            Int32 value = 0;
            for (int i = 0; i < 4; i++)
            {
                // Big-endian: 0x00, 0x00, 0x01, 0x00 gives 256. The high bit of the first byte
                // sets the sign.
                value = (Int32)(value << 8);
                value = (Int32)(value | (byte)messageStream.ReadByte());
            }
            dataItem.Value = value;
            
        }
    }

    /// <summary>
    /// For the "String" Datatype, this will Convert the Input Data to a
    /// string according to the Host Machines Endianess.
    /// </summary>
    public class DeviceToHostStringConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostStringConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(System.IO.MemoryStream messageStream , ref ModbusItemValueResult modbusItem)
        {
            // ToArray returns the whole buffer no matter where the stream position is, so the
            // whole register block is decoded.
            byte[] array = messageStream.ToArray();
            string data = System.Text.Encoding.ASCII.GetString(array);
            // Registers are zero-padded, and the NULs are removed wherever they appear, including
            // inside the text.
            modbusItem.Value = data.Replace("\0", "");
        }
    }

    /// <summary>
    /// For the "UInt16" Datatype, this will Convert the Input Data to 2 bytes
    /// according to the Host Machines Endianess.
    /// </summary>
    public class DeviceToHostUInt16Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostUInt16Converter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(System.IO.MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            UInt16 value = 0;
            for (int i = 0; i < 2; i++)
            {
                value = (UInt16)(value << 8);
                // Masking with a byte cast keeps each read to 8 bits: 0xAB, 0xCD gives 0xABCD.
                value = (UInt16)(value | (byte)messageStream.ReadByte());
            }
            dataItem.Value = value;
        }
    }

    /// <summary>
    /// For the "UInt32" Datatype, this will Convert the Input Data to 4 bytes
    /// according to the Host Machines Endianess.
    /// </summary>
    public class DeviceToHostUInt32Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostUInt32Converter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(System.IO.MemoryStream messageStream,  ref ModbusItemValueResult dataItem)
        {
            UInt32 value = 0;
            for (int i = 0; i < 4; i++)
            {
                value = (UInt32)(value << 8);
                // Big-endian: 0x00, 0x00, 0x01, 0x00 gives 256.
                value = (UInt32)(value | (byte)messageStream.ReadByte());
            }
            dataItem.Value = value;
        }
    }

    /// <summary>
    /// Convert modbus input data to double expression.
    /// </summary>
    public class DeviceToHostDoubleConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostDoubleConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        public void Convert(System.IO.MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            // Eight stream bytes are read, written in reverse into slots 7 down to 0, so the
            // first stream byte becomes the most significant.
            byte[] bytes = new byte[8];
            int i=7;
            //Double is 8 bytes
            for (int x = 0;x<8;x++)
            {
                bytes[i--] = (byte)messageStream.ReadByte();
            }
            dataItem.Value = System.BitConverter.ToDouble(bytes,0);
        }
    }

    /// <summary>
    /// Folds every byte in the buffer big-endian into an int, whatever its length.
    /// </summary>
    public class DeviceToHostInt8Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostInt8Converter(IModbusDataSource dataSource)
         : base(dataSource)
        {       
        }

        public void Convert(System.IO.MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            Byte[] tempValue = messageStream.ToArray();
            int value = 0;
            foreach (byte x in tempValue)
            {
                // Beyond four bytes the earlier bytes are shifted out of the 32-bit int, so only
                // the last four count.
                value =value << 8;
                value = value | x;
            }
            dataItem.Value = value;
        }
    }
}
