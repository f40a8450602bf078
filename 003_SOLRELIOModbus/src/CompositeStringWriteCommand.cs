/*
 * Writes a text value into registers whose bytes several parts share, by reading, changing and
 * writing them back. Each distinct register is read once. The text is laid out over the parts in
 * their order, and each part's bytes are copied into a working copy of its register's word. Every
 * register is then written whole, and the loop stops at the first failed write. The result holds
 * the last write's status, 5100 when the method returns before writing, or the status of a caught
 * ConfigurationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Writes a string whose bytes are spread over parts of 16-bit registers (the counterpart of
    /// CompositeStringReadCommand): the registers are read, each part's bytes replaced in child
    /// order from the string's ASCII bytes (zero padded), and each changed register written whole.
    /// </summary>
    public class CompositeStringWriteCommand : WriteCommand
    {
        private const int LowerByteIndex = 0;
        private const int UpperByteIndex = 1;

        public CompositeStringWriteCommand(IModbusDataSource dataSource) : base(dataSource)
        {
        }

        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 5100);
            diagnosticInfo = new DiagnosticInfo(5100);
            try
            {
                CompositeStringCommandDefinition compositeDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name) as CompositeStringCommandDefinition;
                if (compositeDefinition == null)
                {
                    Log.Error(String.Format("CompositeStringWriteCommand::Write: CompositeStringCommandDefinition is not defined for {0}.", itemToWrite.Name));
                    return statusCode;
                }

                // The registers the parts are in, each read once, in part order.
                ModbusItemCollection registers = new ModbusItemCollection();
                foreach (BitItemDefinition part in compositeDefinition.BitItemDefinitions)
                {
                    ModbusCommandDefinition registerDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(part.Register);
                    // Registers are matched by their definition instance, so two parts in one
                    // register lead to one read and one write.
                    if (registers.Find(p => p.Tag == registerDefinition) == null)
                    {
                        registers.Add(new ModbusItem(registerDefinition));
                    }
                }
                ModbusItemValueResultCollection registerValues = null;
                DiagnosticInfoCollection diagInfoCollection = null;
                statusCode = _DataSource.Read(context, registers, out registerValues, out diagInfoCollection);
                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(String.Format("CompositeStringWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                    return statusCode;
                }

                // The buffer is as long as all the parts together, so longer text is cut and
                // shorter text is padded with zero bytes: parts of lengths 1, 1 and 2 with "AB"
                // give A, B, 0, 0.
                byte[] text = new byte[compositeDefinition.BitItemDefinitions.Sum(BI => BI.Length)];
                // A null value becomes an empty string, so every part is written as zero bytes.
                byte[] textBytes = Encoding.ASCII.GetBytes(Convert.ToString(itemToWrite.Value));
                Buffer.BlockCopy(textBytes, 0, text, 0, Math.Min(textBytes.Length, text.Length));

                // Each register word low byte first, as the read command takes the parts out.
                Dictionary<string, byte[]> words = new Dictionary<string, byte[]>();
                int offset = 0;
                foreach (BitItemDefinition part in compositeDefinition.BitItemDefinitions)
                {
                    byte[] word;
                    if (!words.TryGetValue(part.Register, out word))
                    {
                        // Reversing the read bytes puts the last read byte at index 0. The word is
                        // kept in the dictionary so that later parts of the same register change
                        // this same array instead of starting again from the read.
                        word = (registerValues.First(R => R.Tag.Name == part.Register).Value as byte[]).Reverse().ToArray();
                        words.Add(part.Register, word);
                    }
                    // Index 0 copies into byte 0 of the reversed word and any other index into
                    // byte 1, so a part of length 2 at index 0 fills both bytes.
                    int startOffset = part.Index == 0 ? LowerByteIndex : UpperByteIndex;
                    Buffer.BlockCopy(text, offset, word, startOffset, part.Length);
                    offset += part.Length;
                }

                foreach (ModbusItem register in registers)
                {
                    int value = 0;
                    // Reversing again restores the read order before folding. With read bytes
                    // {0x12, 0x34} and 'A' (0x41) placed at index 1, the word {0x34, 0x41} goes
                    // back to {0x41, 0x34} and folds to 0x4134.
                    foreach (byte registerByte in words[register.Tag.Name].Reverse())
                    {
                        value = (value << 8) | registerByte;
                    }
                    ModbusItemResult itemResult = null;
                    // Every register is written, even one its parts left unchanged.
                    statusCode = _DataSource.Write(context, new ModbusItemValue(register.Tag, value), out itemResult, out diagnosticInfo);
                    result.StatusCode = itemResult.StatusCode;
                    if (!StatusCode.IsGood(statusCode))
                    {
                        // Registers after the failed one are left as they were read.
                        break;
                    }
                }
            }
            catch (ConfigurationException configurationException)
            {
                Log.Error("Exception Captured:", configurationException);
                result.StatusCode = configurationException.StatusCode;
                diagnosticInfo = configurationException.DiagnosticInfo;
            }
            return statusCode;
        }
    }
}
