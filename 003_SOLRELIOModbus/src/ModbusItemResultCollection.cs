/*
 * Finds the position of the first result whose tag name matches exactly, and returns -1 when none
 * matches.
 */
using System.Collections.Generic;

namespace SOLRELIO.Modbus
{
    public class ModbusItemResultCollection : List<ModbusItemResult>
    {
        public int IndexOf(string name)
        {
            int count = this.Count;
            for (int i = 0; i < count; i++)
            {
                if (this[i].Tag.Name == name)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
