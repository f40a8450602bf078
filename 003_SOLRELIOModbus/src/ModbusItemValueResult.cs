/*
 * An item value that also carries a StatusCode; the three-argument constructor sets the tag and
 * value through the base and casts a raw int into that status.
 */
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    public class ModbusItemValueResult : ModbusItemValue
    {
        public ModbusItemValueResult() : base() { }

        public ModbusItemValueResult(ModbusCommandDefinition tag) :  base(tag) { }       

        public  ModbusItemValueResult(ModbusCommandDefinition tag, object value, int statusCode) : base(tag, value)
        {
            StatusCode = (StatusCode)statusCode;
        }

        public StatusCode StatusCode
        {
            get;
            set;
        }
    }
}
