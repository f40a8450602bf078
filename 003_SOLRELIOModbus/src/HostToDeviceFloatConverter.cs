//====================================================================
// Modbus DataTypes Converters were implemented here.
// 1. HosttoDeviceFloatConverter For Floating Point Numbers To Host
//====================================================================

namespace SOLRELIO.Modbus
{
    using System;
    using System.IO;
    using SOLRELIO.Common;
    using System.Text;
    //**********************************************************************

    public class HostToDeviceFloatConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        /// <summary>
        /// Index into m_FloatByteOrders that Convert uses. It stays 0 when Initialize cannot read
        /// the device setting, and it must be 0 to 3 because the table has four entries.
        /// </summary>
        protected int m_FloatByteOrder; 
        protected uint[] m_FloatByteOrders;
        

        public HostToDeviceFloatConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        public override void Initialize()
        {
            // Each entry packs four indices into the BitConverter byte array, and Convert writes
            // the lowest packed byte first. For example, 0x02030001 writes source bytes 1, 0, 3,
            // 2, while 0x00010203 writes 3, 2, 1, 0, which reverses a little-endian host's bytes.
            m_FloatByteOrders = new uint[] { 0x00010203, 
                                                    0x02030001, 
                                                    0x01000302, 
                                                    0x03020100};
            try
            {
                //By default Floating Point load Byteorder is 0
                ModbusCommandDefinition fpCommandDef = _DataSource.ModbusConfiguration.GetDataItemDefinition("FloatingPointByteOrderCode");
                ModbusItem fpItem = new ModbusItem(fpCommandDef);

                DiagnosticInfo diagnosticInfo = null;
                ModbusItemValueResult valueResult = null;
                // The setting is read through the same data source as any other item, so it can
                // fail like a normal read.
                StatusCode status = _DataSource.Read(new OperationContext(), fpItem, out valueResult, 
                    out diagnosticInfo);

				if (StatusCode.IsGood(status))
				{
				    if (valueResult.Value != null)
				    {
				        // The raw bytes are turned into a typed value by the item's own
				        // device-to-host converter before the integer conversion below.
				        IDeviceToHostConverter dc = _DataSource.GetDeviceToHostConvertor(fpItem.Tag.DeviceToHostConverter);
				        MemoryStream stream = new MemoryStream(valueResult.Value as byte[]);
				        dc.Convert(stream, ref valueResult);
				    }

				    // Convert.ToInt32 returns 0 for a null value, so an empty read selects byte
				    // order 0.
				    m_FloatByteOrder = System.Convert.ToInt32(valueResult.Value);
				}
				else
				{
                    Log.Error("Unable to read FloatingPointByteOrderCode");
				}
			}
            catch (Exception ex) 
			{ 
				Log.Error("Exception Captured in IHosttoDeviceConverter", ex);
			}
        }
        
        //**********************************************************************
        
        public void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream)
        { 
                
            // The value is narrowed to a 32-bit float first, so BitConverter always yields exactly
            // four bytes to reorder.
            byte[] bytes = BitConverter.GetBytes(System.Convert.ToSingle(modbusItem.Value));
            uint byteOrder = m_FloatByteOrders[m_FloatByteOrder];
            memStream.WriteByte(bytes[byteOrder & 0x000000ff]);
            memStream.WriteByte(bytes[(byteOrder & 0x0000ff00) >> 8]);
            memStream.WriteByte(bytes[(byteOrder & 0x00ff0000) >> 16]);
            memStream.WriteByte(bytes[byteOrder >> 24]);
          
        }
       


    }


}
