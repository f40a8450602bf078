using System;
using System.Globalization;

namespace MVSnapOnDB
{
    /// <summary>
    /// Reads the values the database keeps as en-US (language neutral) text.
    /// </summary>
    public static class LanguageNeutralConvertor
    {
        private static readonly CultureInfo Neutral = new CultureInfo("en-US");

        /// <summary>
        /// Gives a stored number as text of the current culture, so that parsing with the current
        /// culture reads it; for example "1.5" becomes "1,5" under de-DE. Text that is not a
        /// number is given back as it is, null as an empty string.
        /// </summary>
        public static object ConvertValueToSystemLocale(string value)
        {
            double number;
            if (double.TryParse(value, NumberStyles.Float, Neutral, out number))
            {
                return number.ToString(CultureInfo.CurrentCulture);
            }
            return value ?? string.Empty;
        }

        /// <summary>
        /// Parses stored en-US text into the native type named by a variable definition's
        /// DataType.
        /// </summary>
        public static void ConvertValueToNativeType(string dataType, string value, out object result)
        {
            ConvertValueToNativeType(dataType, value, Neutral, out result);
        }

        /// <summary>
        /// Parses text with the given culture into the type named by dataType (Bool, Byte, Int16,
        /// UInt16, Int, Int24, Int32, UInt32, Float, Double; any other name is text). Text that
        /// does not parse, and null, are given back unchanged.
        /// </summary>
        internal static void ConvertValueToNativeType(string dataType, string value, IFormatProvider provider, out object result)
        {
            result = value;
            if (value == null)
            {
                return;
            }
            string text = value.Trim();
            switch ((dataType ?? string.Empty).ToLowerInvariant())
            {
                case "bool":
                    bool flag;
                    double number;
                    if (bool.TryParse(text, out flag))
                        result = flag;
                    else if (double.TryParse(text, NumberStyles.Float, provider, out number))
                        result = number != 0;
                    break;
                case "byte":
                    byte byteValue;
                    if (byte.TryParse(text, NumberStyles.Integer, provider, out byteValue))
                        result = byteValue;
                    break;
                case "int16":
                    short shortValue;
                    if (short.TryParse(text, NumberStyles.Integer, provider, out shortValue))
                        result = shortValue;
                    break;
                case "uint16":
                    ushort ushortValue;
                    if (ushort.TryParse(text, NumberStyles.Integer, provider, out ushortValue))
                        result = ushortValue;
                    break;
                case "int":
                case "int24":
                case "int32":
                    int intValue;
                    if (int.TryParse(text, NumberStyles.Integer, provider, out intValue))
                        result = intValue;
                    break;
                case "uint32":
                    uint uintValue;
                    if (uint.TryParse(text, NumberStyles.Integer, provider, out uintValue))
                        result = uintValue;
                    break;
                case "float":
                    float floatValue;
                    if (float.TryParse(text, NumberStyles.Float, provider, out floatValue))
                        result = floatValue;
                    break;
                case "double":
                    double doubleValue;
                    if (double.TryParse(text, NumberStyles.Float, provider, out doubleValue))
                        result = doubleValue;
                    break;
            }
        }
    }
}
