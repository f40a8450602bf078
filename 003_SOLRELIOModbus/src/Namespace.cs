/*
 * Static readonly integer identifiers named FDA, Modbus and Connection.
 */
namespace SOLRELIO.Modbus
{
    public class Namespace
    {
        public static readonly int FDA = 10;
        public static readonly int Modbus = 2;
        public static readonly int Connection = 4;
    }
}
