/*
 * A list of item values, as the write frame builder takes them.
 */
using System.Collections.Generic;

namespace SOLRELIO.Modbus
{
    public class ModbusItemValueCollection : List<ModbusItemValue>
    {
    }
}
