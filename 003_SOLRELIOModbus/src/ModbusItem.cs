/*
 * Pairs a command definition with its request and response frames; ToString gives the definition's
 * name, or an empty string when there is none.
 */
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
	public class ModbusItem
	{
	    public ModbusCommandDefinition Tag { get; set; }
	    public ModbusFrame RequestFrame { get; set; }
	    public ModbusFrame ResponseFrame { get; set; }

		public ModbusItem() { }
		public ModbusItem(ModbusCommandDefinition tag)
        {
            Tag = tag;
        }

		public override string ToString()
		{
		    return Tag != null ? Tag.Name : "";
		}
	}
}
