using System.Globalization;

namespace MVSnapOnDB
{
    /// <summary>
    /// Reads values as the device layer gives them, in the text of the current culture.
    /// </summary>
    public static class SystemLanguageConvertor
    {
        /// <summary>
        /// Parses current-culture text into the native type named by a variable definition's
        /// DataType; callers then store it as en-US text.
        /// </summary>
        public static void ConvertValueToNativeType(string dataType, string value, out object result)
        {
            LanguageNeutralConvertor.ConvertValueToNativeType(dataType, value, CultureInfo.CurrentCulture, out result);
        }
    }
}
