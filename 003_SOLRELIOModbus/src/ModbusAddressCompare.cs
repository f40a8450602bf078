using System.Collections.Generic;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Compares two modbus address
    /// </summary>
    public class ModbusAddressCompare : IComparer<ModbusItem>
    {
        /// <summary>
        /// Compares two modbus items based on begin Address
        /// </summary>
        /// <param name="x">Modbus Item </param>
        /// <param name="y">Modbus Item </param>
        /// <returns>Value according to Location</returns>
        public int Compare(ModbusItem x, ModbusItem y)
        {
            // Orders by the midpoint of x against the start of y, for example address 10 with
            // length 4 gives midpoint 12.
            int MiddleAddress = x.Tag.Address + (x.Tag.Length / 2);
            // Ties and lower midpoints both sort x first, so this never returns 0, even when x and
            // y are the same item.
            if (MiddleAddress == y.Tag.Address)
            {
                return -1;
            }

            if (MiddleAddress < y.Tag.Address)
            {
                return -1;
            }
            return 1;
        }
    }
}
