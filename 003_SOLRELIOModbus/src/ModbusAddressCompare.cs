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
            // Orders by the midpoint of x against the midpoint of y, for example address 10 with
            // length 4 gives midpoint 12.
            int MiddleAddress = x.Tag.Address + (x.Tag.Length / 2);
            int OtherMiddleAddress = y.Tag.Address + (y.Tag.Length / 2);
            // Equal midpoints fall back to the name, so only the same item compares equal; lower
            // midpoints sort x first.
            if (MiddleAddress == OtherMiddleAddress)
            {
                return string.CompareOrdinal(x.Tag.Name, y.Tag.Name);
            }

            if (MiddleAddress < OtherMiddleAddress)
            {
                return -1;
            }
            return 1;
        }
    }
}
