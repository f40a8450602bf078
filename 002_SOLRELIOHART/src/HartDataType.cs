/*
 * String constants naming HART parameter value types, from Bool through UInt32. The class is
 * abstract and holds only constants, so it is never instantiated.
 */
namespace SOLRELIO.HART
{
    public abstract class HartDataType
    {
        public const string Bool = "Bool";
        public const string Byte = "Byte";
        public const string Int16 = "Int16";
        public const string Int24 = "Int24";
        public const string Int32 = "Int32";
        public const string Float = "Float";
        public const string Packed = "Packed";
        public const string String = "String";
        public const string Date = "Date";
        public const string UInt16 = "UInt16";
        public const string UInt32 = "UInt32";
    }
}
