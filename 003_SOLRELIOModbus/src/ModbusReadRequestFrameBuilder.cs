/*
 * Builds one Modbus read request that covers one or more items as a single block, taking the
 * function code and start address from the first item.
 */
using System;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    internal class ModbusReadRequestFrameBuilder : FrameBuilderBase, IModbusReadRequestFrameBuilder
    {
        #region Constructors

        public ModbusReadRequestFrameBuilder(IModbusDataSource dataSource)
            :base(dataSource)
        {
          
        }

        #endregion
        public ModbusFrame BuildFrame(int address, ModbusItem item)
        {
            Guard.ArgumentNotNull(item, "item");

            var itemCollection = new ModbusItemCollection();
            itemCollection.Add(item);
            return BuildFrame(address, itemCollection);
        }

        /// <summary>
        /// Only the first item sets the function code and address. Each item adds (Length + 1) / 2
        /// to Quantity, so lengths 4 and 3 give 2 + 2 = 4.
        /// </summary>
        public ModbusFrame BuildFrame(int address, ModbusItemCollection itemCollection)
        {
            Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");

            var frame = new ModbusFrame();
            var firstItem = itemCollection[0];
            frame.Quantity = 0;
            frame.SlaveAddress = (byte) address;
            frame.FunctionCode = LocationReadFunctionCodeMap[firstItem.Tag.LocationType];
            frame.Address = (Int16)(firstItem.Tag.Address & 0xFFFF);

            foreach (var modbusItem  in itemCollection)
            {
                frame.Quantity += (Int16) ((int) (modbusItem.Tag.Length + 1) / 2);  
            }
            return frame;
        }
    }
}
