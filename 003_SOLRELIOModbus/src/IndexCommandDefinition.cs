/*
 * Command definition for indexed items: it selects the indexed read and write commands and carries
 * an integer index loaded from the index configuration field.
 */
using System;
using SOLRELIO.Configuration;


namespace SOLRELIO.Modbus
{
    public class IndexCommandDefinition : ModbusCommandDefinition
    {
        [ConfigXMLFieldAttribute("index")]
        public int Index
        {
            get;
            set;
        }

        public IndexCommandDefinition() : base()
        {
            ReadCommand = "IndexedReadCommand";
            WriteCommand = "IndexedWriteCommand";
        }
    }
}
