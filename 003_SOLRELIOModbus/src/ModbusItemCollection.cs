/*
 * A list of Modbus items that can also find an item's position by the Name of its configuration
 * tag, returning -1 when none matches.
 */
using System.Collections.Generic;
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    public class ModbusItemCollection : List<ModbusItem>
    {
        public int IndexOf(string name)
        {
            for(int i=0; i< Count; i++)
            {
                // The first match wins, and each Tag is cast to ConfigurationElement.
                if(((ConfigurationElement)this[i].Tag).Name == name)
                    return i;
            }

            return -1;
        }
    }
}
