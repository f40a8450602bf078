/*
 * A Modbus item that pairs its command definition with a value of any type, which the
 * host-to-device converters read when they build writes.
 */
namespace SOLRELIO.Modbus
{
    public class ModbusItemValue : ModbusItem
    {
        public object Value
        {
            get;
            set;
        }

        public ModbusItemValue() : base() { }

        public ModbusItemValue(ModbusCommandDefinition tag)  : base(tag) { }

        public ModbusItemValue(ModbusCommandDefinition tag, object value) : base(tag) { Value = value; }
    }
}
