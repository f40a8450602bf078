/*
 * Reads composite integer items whose value is built from bit fields of one or more Modbus
 * registers or coils. GetReadCommandParameters turns each requested composite into the distinct
 * register reads it needs. Read relies on _modbusItemResultCollection already holding those
 * register results and calls GetItemValueResult for each item. That method puts each child's bit
 * slice into the child's Data, joins the slices into bytes, converts them with
 * DeviceToHostConverter and applies MaskValue. Child Data lives on the shared definition objects,
 * so each read overwrites it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using System.Collections;

namespace SOLRELIO.Modbus
{
    public class CompositeIntegerReadCommand : ReadCommand
    {
        public CompositeIntegerReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        
        /// <summary>
        /// Clears the shared parameter list first so an earlier call's entries are not carried
        /// over. Items or child registers without a definition are logged and skipped. A
        /// ConfigurationException for one child is logged and the loop goes on to the next child.
        /// </summary>
        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            _ReadCommandParameters.Clear();
            foreach (Item I in itemsToRead)
            {
                ModbusCommandDefinition def = _DataSource.ModbusConfiguration.GetDataItemDefinition(I.Name);
                if(def==null)
                {
                    Log.Debug(String.Format("CompositeIntegerReadCommand::GetModbusItemCollection. ModbusCommandDefinition is not found for {0} ",I.Name));
                    continue;
                }
                 // Every child is read as BitItemDefinition; a child of another type is skipped.
                 foreach(var child in def.GetChildren())
                {
                   var BitDef=child as BitItemDefinition;
                   if (BitDef == null) continue;
                    try
                    {
                        ModbusCommandDefinition defItem = _DataSource.ModbusConfiguration.GetDataItemDefinition(BitDef.Register);
                        if (defItem != null)
                        {
                            var item = new ModbusItem(defItem);
                            // Two children on one register, such as bits 0-3 and 4-7 of a holding
                            // register, produce a single read because duplicates are matched by
                            // Tag.
                            if (_ReadCommandParameters.Find(p => p.Tag == item.Tag) == null)
                                _ReadCommandParameters.Add(item);
                        }
                        else
                            Log.Debug(String.Format("CompositeIntegerReadCommand::GetReadParameters. ModbusCommandDefinition is not found for {0} ", BitDef.Name)); 
                    }
                    catch (ConfigurationException e)
                    {
                        Log.Error("Problem to Read Command Parameters :", e);
                    }
                }
           }
            return _ReadCommandParameters;
        }

       
        /// <summary>
        /// Returns Good unless an item fails, in which case it returns the status of the last
        /// failing item. The finally block adds one value and one diagnostic for each item handled,
        /// so both collections stay index-aligned with itemsToRead. On a ConfigurationException the
        /// value is a Bad result carrying the item name.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {

            StatusCode code = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (Item I in itemsToRead)
            {
                ItemValueResult itemResult = null;
                // The diagnostic starts Bad and takes the result's status once a value is
                // obtained.
                DiagnosticInfo info = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                try
                {
                    var compositeIntDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(I.Name) as CompositeIntegerCommandDefinition;

                    //read the complete result at once
                    itemResult = GetItemValueResult(compositeIntDataItemDef);

                    info.StatusCode = itemResult.StatusCode;
                    if (StatusCode.IsError(itemResult.StatusCode))
                    {
                        code = itemResult.StatusCode;
                    }
                }
                catch (ConfigurationException e)
                {
                    info = e.DiagnosticInfo;
                    itemResult = new ItemValueResult()
                    {
                        StatusCode = StatusCode.Bad.Code,
                        Name = I.Name
                    };
                    Log.Error("Error :", e);
                }
                finally
                {
                    values.Add(itemResult);
                    diagnosticInfoCollection.Add(info);
                }

            }

            return code;
        }

        /// <summary>
        /// Stops at the first child whose register result is not Good and returns that status
        /// without building a value. A child left with null Data makes
        /// GetCompositeDataItemValueResult return Bad. The mask is applied only when MaskValue is
        /// positive and a value exists; for example, 0x1F3 masked with 0xFF gives 0xF3.
        /// </summary>
        protected virtual ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemValueResult = null;
            compositeIntDataItemDef.UpdateCompositeItemDefinitions();

            foreach (var BitItem in compositeIntDataItemDef.BitItemDefinitions)
            {
                // Registers absent from the read results clear that child's Data, so earlier
                // reads are not reused.
                var itemValueResultIndex = _modbusItemResultCollection.IndexOf(BitItem.Register);
                if (itemValueResultIndex >= 0)
                {
                    ModbusItemValueResult modbusItemValueResult = _modbusItemResultCollection.ElementAt(itemValueResultIndex);
                    if (modbusItemValueResult == null || !SOLRELIO.Common.StatusCode.IsGood(modbusItemValueResult.StatusCode))
                    {
                        Log.Error(String.Format("CompositeIntegerReadCommand::GetItemValueResult: Failed to read Register {0} for  {1}", BitItem.Register, compositeIntDataItemDef.Name));
                        itemValueResult = new ItemValueResult(compositeIntDataItemDef.Name) { StatusCode = modbusItemValueResult.StatusCode };
                        return itemValueResult;
                    }
                    //read the indiviudla item and assign the data in bitset format for each child bititemdefinition 
                    SetCompositeChildItemData(BitItem, modbusItemValueResult);
                }
                else
                    BitItem.Data = null;
            }
            //convert the complete item composite node as integer
            itemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);
            //apply mask to result and return it
            if (compositeIntDataItemDef.MaskValue > 0 && itemValueResult.Value != null)
            {
                // Convert.ToInt32 needs the converted host value to be numeric and within Int32
                // range.
                int val = Convert.ToInt32(itemValueResult.Value);
                itemValueResult.Value = (val & compositeIntDataItemDef.MaskValue);

            }
            return itemValueResult;
        }

        //Returns BitArray of the reversed bytes for register and input locations
        //For Coils it constructs a Bitarray of 1 element
        protected virtual BitArray GetModbusItemValueAsBitArray(ModbusItemValueResult itemValueResult)
        {
            // Modbus register bytes are big-endian, while BitArray numbers bits from the low bit
            // of byte 0. Reversing the bytes makes bit 0 the register's lowest bit; for bytes
            // 0x12,0x34, bit 0 is the low bit of 0x34. A coil yields one bit, true when its first
            // byte is non-zero.
            byte[] data = itemValueResult.Value != null ? itemValueResult.Value as byte[] : null;
            if (itemValueResult.Tag.LocationType != LocationType.Coil)
            {
                return data != null ? new BitArray(data.Reverse().ToArray()) : null;
            }
            else
            {
                if (data == null) return null;
                var itemData = new BitArray(1);
                itemData.Set(0, Convert.ToBoolean(data[0]));
                return itemData;
            }
        }

        /// <summary>
        /// Rounds up to whole bytes: 12 bits give 1 byte plus 1 for the remainder, so 2.
        /// </summary>
        protected int GetBytesCount(int bitCount)
        {
            int bytesCount = bitCount / 8;
            if (bitCount % 8 != 0) bytesCount++;
            return bytesCount;
        }

        /// <summary>
        /// Copies Size bits starting at Index into a fresh array. With Index 4 and Size 3, bits 4,
        /// 5 and 6 of the register become bits 0-2 of the child's Data. If Index plus Size goes
        /// past the register's bit count, BitArray.Get throws.
        /// </summary>
        protected virtual void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, ModbusItemValueResult itemValueResult)
        {
            BitArray itemData = GetModbusItemValueAsBitArray(itemValueResult);
            if (itemData == null)
            {
                bitItemDefinition.Data = null;
                Log.Error(String.Format("CompositeIntegerReadCommand::SetCompositeChildItemData: Failed to read register {0} ", bitItemDefinition.Register));
                return;
            }
            var bitArray = new BitArray(bitItemDefinition.Size);
            for (int i = bitItemDefinition.Index; (i - bitItemDefinition.Index) < bitItemDefinition.Size; i++)
            {
                bitArray.Set(i - bitItemDefinition.Index, itemData.Get(i));
            }
            bitItemDefinition.Data = bitArray;
        }

        /// <summary>
        /// Joins the children's Data in list order, with the first child in the lowest bits.
        /// Returns Bad with no value as soon as a child has no Data.
        /// </summary>
        protected virtual ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            var itemValueResult = new ItemValueResult
                {
                    Timestamp = DateTime.Now,
                    TimestampSpecified = true,
                    QualitySpecified = false,
                    Name = compositeIntDataItemDef.Name,
                    StatusCode = StatusCode.Good.Code
                };
             
            var totalBitSize = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            int bytesCount = GetBytesCount(totalBitSize);
            byte[] destinationArray = new byte[bytesCount];

            int bitIndex = 0;
             
            var compositeBitArray = new bool[totalBitSize];
            foreach(var BI in compositeIntDataItemDef.BitItemDefinitions)
            {
                var data=BI.Data as BitArray;
                if (data != null)
                {
                    data.CopyTo(compositeBitArray, bitIndex);
                    bitIndex += BI.Size;
                }
                else
                {
                    Log.Error(String.Format("CompositeIntegerReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0}",compositeIntDataItemDef.Name));
                    itemValueResult.StatusCode = StatusCode.Bad.Code;
                    return itemValueResult;
                }
            }
            var result=new BitArray(compositeBitArray);
            // BitArray.CopyTo packs bit 0 into the low bit of byte 0, so bytes come out least
            // significant first and are reversed to big-endian before conversion. Children of
            // sizes 8 and 4 give 12 bits in 2 bytes; the first child fills the low byte, which
            // ends up last.
            result.CopyTo(destinationArray, 0);
            if (destinationArray.Length > 1)
                destinationArray = destinationArray.Reverse().ToArray();
            
            itemValueResult.Value = GetHostValue(destinationArray, compositeIntDataItemDef.DeviceToHostConverter);
             
            return itemValueResult;

        }
    }
}
