/*
 * Builds Modbus write request frames from item values, either for one item or for a run of items
 * written in one request. Function code, start address and quantity come from the item tags. The
 * data bytes come from each tag's host-to-device converter or, for coils in a collection, from
 * packed bits.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
namespace SOLRELIO.Modbus {
    internal class ModbusWriteRequestFrameBuilder : FrameBuilderBase, IModbusWriteRequestFrameBuilder {
        public ModbusWriteRequestFrameBuilder(IModbusDataSource dataSource) : base(dataSource) {
        }
        public ModbusFrame BuildFrame(int address, ModbusItemValue item) {
            SOLRELIO.Util.Guard.ArgumentNotNull(item, "item");
            ModbusFrame modbusFrame = new ModbusFrame();
            try {
                // The slave address is truncated to a byte and the tag address to its low 16 bits;
                // as Int16, addresses above 0x7FFF come out negative.
                modbusFrame.SlaveAddress = (byte)address;
                modbusFrame.FunctionCode = LocationWriteFunctionCodeMap[item.Tag.LocationType];
                modbusFrame.Address = (Int16)(item.Tag.Address & 0xffff);
                // Length is halved, rounding up: 1 gives 1, and 3 or 4 give 2. Above 1 the
                // multiple-write code replaces the single-write one, and any type other than
                // holding register is treated as coils.
                modbusFrame.Quantity = (Int16)((item.Tag.Length+1)/2);
                if (modbusFrame.Quantity > 1) {
                    modbusFrame.FunctionCode = item.Tag.LocationType == LocationType.HoldingRegister ? ModbusFunctionCode.WriteMultipleRegisters : ModbusFunctionCode.WriteMultipleCoils;
                }
                
                IHostToDeviceConverter writer = _DataSource.GetHostToDeviceConvertor(item.Tag.HostToDeviceConverter);
                MemoryStream dataStream = new MemoryStream();
                writer.Convert(item, ref dataStream);
                modbusFrame.Data = dataStream.ToArray();
                // An unmapped location type or a failing converter lands in the catch, which logs
                // it; the frame is then returned with only the fields set so far.
                modbusFrame.DataCount = (byte)dataStream.Length;
               
            }
            catch (Exception ex) {
                Log.Error("Error while writing", ex);
            }
            return modbusFrame;
        }
        public ModbusFrame BuildFrame(int address, ModbusItemValueCollection itemCollection) {
            SOLRELIO.Util.Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");
            ModbusFrame modbusFrame = new ModbusFrame();
            // The first item sets the start address and, through its location type, the function
            // code for the whole frame.
            ModbusItem tag = itemCollection.FirstOrDefault();
            modbusFrame.Quantity = 0;
            modbusFrame.SlaveAddress = (byte)address;
            modbusFrame.Address = (short)(tag.Tag.Address & 0xffff);
            MemoryStream dataStream = new MemoryStream();
            if (tag.Tag.LocationType == LocationType.HoldingRegister) {
                modbusFrame.FunctionCode = ModbusFunctionCode.WriteMultipleRegisters;
                foreach (var item in itemCollection) {
                    // Quantities add up per item, and the converters append to one shared stream
                    // in collection order.
                    modbusFrame.Quantity += (Int16)((item.Tag.Length+1) / 2);
                    IHostToDeviceConverter writer = _DataSource.GetHostToDeviceConvertor(item.Tag.HostToDeviceConverter);
                    writer.Convert(item, ref dataStream);
                }
            }
            else {
                modbusFrame.FunctionCode = ModbusFunctionCode.WriteMultipleCoils;
                // Each item takes one bit, rounded up to whole bytes, so 10 items give 1 + 1 = 2
                // bytes. BitArray.CopyTo places item i at bit i % 8 of byte i / 8, lowest bit
                // first, and any non-zero value counts as true.
                short byteCount = (short)(itemCollection.Count / 8);
                if(itemCollection.Count % 8 != 0) {
                    byteCount++;
                }
                modbusFrame.Quantity = (short)itemCollection.Count;
                byte[] bytesArray = new byte[byteCount];
                BitArray bitArray = new BitArray(itemCollection.Count, false);

                for (int i = 0; i < itemCollection.Count; i++) {
                    ModbusItemValue item = itemCollection[i];
                    int itemValue = Convert.ToInt32(item.Value);
                    bitArray.Set(i, Convert.ToBoolean(itemValue));
                }
                bitArray.CopyTo(bytesArray, 0);
                dataStream.Write(bytesArray, 0, bytesArray.Length);
            }
            modbusFrame.Data = dataStream.ToArray();
            modbusFrame.DataCount = (byte)dataStream.Length;
            return modbusFrame;
        }
    }
}
