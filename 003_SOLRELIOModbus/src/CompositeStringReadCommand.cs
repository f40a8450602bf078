/*
 * Turns Modbus register bytes into string values for composite items. Each child bit item first
 * gets its slice of its register's bytes in SetCompositeChildItemData, which stores it in Data.
 * GetCompositeDataItemValueResult then joins those slices in definition order and hands them to
 * the item's device-to-host converter. Children must therefore be filled before the composite
 * result is built.
 */
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
namespace SOLRELIO.Modbus
{
    public class CompositeStringReadCommand : CompositeIntegerReadCommand
    {
        private const int LowerByteIndex = 0;
        private const int UpperByteIndex = 1;

        public CompositeStringReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {           
        }

        /// <summary>
        /// A null register value, or one that is not a byte[], leaves Data null, and that later
        /// marks the whole composite Bad.
        /// </summary>
        protected override void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, ModbusItemValueResult itemValueResult)
        {
            byte[] valueWord = SwapItemValueResult(itemValueResult);
            byte[] value = null;
            if (valueWord == null)
            {
                bitItemDefinition.Data = value; // Default null
                Log.Error(string.Format("CompositeStringReadCommand::SetCompositeChildItemData: Failed to read register {0} ", bitItemDefinition.Register));
                return;
            }

            value = new byte[bitItemDefinition.Length];
            // After the swap, Index 0 copies from byte 0 and any other Index copies from byte 1.
            // For example, Value {0x41, 0x42} becomes {0x42, 0x41}, so Index 0 with Length 1
            // yields {0x42} and Index 1 yields {0x41}.
            int startOffset = bitItemDefinition.Index == 0 ? LowerByteIndex : UpperByteIndex;            
            System.Buffer.BlockCopy(valueWord, startOffset, value, 0, bitItemDefinition.Length);
            bitItemDefinition.Data = value;
        }


        protected byte[] SwapItemValueResult(ModbusItemValueResult itemValueResult)
        {
            byte[] value = itemValueResult.Value as byte[];
            if (value == null) return value;            
            return value.Reverse().ToArray();
        } 

        protected override ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemValueResult = new ItemValueResult() { Timestamp = System.DateTime.Now, TimestampSpecified = true, QualitySpecified = false, Name = compositeIntDataItemDef.Name, StatusCode = (int)StatusCode.Good }; 
            // The buffer length is the sum of all child Lengths, e.g. children of 2 and 1 bytes
            // give 3.
            byte[] arrayValue = new byte[compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Length)];
            int offset = 0;
            foreach (BitItemDefinition bitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
            {
                // On the first child without Data the status turns Bad and the loop stops; the
                // later bytes stay zero, yet the array is still passed to the converter.
                if (bitItemDefinition.Data != null)
                {                    
                    System.Buffer.BlockCopy(bitItemDefinition.Data as byte[], 0, arrayValue, offset, bitItemDefinition.Length);
                    offset += bitItemDefinition.Length;
                }
                else
                {
                    Log.Error(string.Format("CompositeStringReadCommand::CompileCompositeDataItemValueResult: Failed to read composite item {0}", compositeIntDataItemDef.Name));
                    itemValueResult.StatusCode = (int)StatusCode.Bad;
                    break;
                }
            }
            itemValueResult.Value = GetHostValue(arrayValue, compositeIntDataItemDef.DeviceToHostConverter);
            return itemValueResult;
        }
        
    }
}
