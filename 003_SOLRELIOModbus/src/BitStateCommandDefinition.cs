/*
 * Command definition for a bit-state item: it selects the bit-state read command and carries a
 * default state string loaded from the defaultState configuration field.
 */
using System;
using SOLRELIO.Configuration;


namespace SOLRELIO.Modbus
{
    public class BitStateCommandDefinition : ModbusCommandDefinition
    {
        [ConfigXMLFieldAttribute("defaultState")]
        public string DefaultState
        {
            get;
            set;
        }

        public BitStateCommandDefinition()
            : base()
        {
            ReadCommand = "BitStateItemReadCommand";
            // Starts empty rather than null, so the property has a value until configuration sets
            // it.
            DefaultState = String.Empty;
        }
    }
}
