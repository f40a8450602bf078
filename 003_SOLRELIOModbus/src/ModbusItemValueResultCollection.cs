/*
 * Lists Modbus read results and finds the index of the first result whose tag name matches, or -1.
 */
using System.Collections.Generic;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    public class ModbusItemValueResultCollection : List<ModbusItemValueResult>
    {
        public int IndexOf(string name)
        {
            for (int n = 0; n < Count; n++)
            {
                if (this[n].Tag.Name == name)
                    return n;
            }
            return -1;
        }
    }
}
