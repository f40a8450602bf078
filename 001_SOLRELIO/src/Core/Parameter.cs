/*
 * Converts one field between a typed value and its raw bytes, choosing the format by the DataType
 * string. Pack builds Length bytes from Value, and Unpack reads a byte buffer back into Value.
 * Multi-byte numbers are stored with the most significant byte first. Packed text stores four
 * 6-bit characters in every three bytes. An unknown DataType makes either method throw.
 */
using System;
using System.Text;
using SOLRELIO.Util;
using SOLRELIO.Client;



namespace SOLRELIO.Core
{
    public class Parameter : IParameter
    {
        public Parameter()
        {
        }
        public string Name { get; set; }
        /// <summary>
        /// Number of bytes Pack produces, and for Packed text the number of bytes Unpack decodes.
        /// </summary>
        public int Length { get; set; }
        public string DataType { get; set; }
        public int Position { get; set; }
        public object Value { get; set; }
        public string Group { get; set; }
        public byte[] Pack()
        {
            byte[] binRequestData = new byte[Length];

            switch (DataType)
            {
                case "Bool":
                    binRequestData[0] = Convert.ToBoolean(Value) ? (byte)0x1 : (byte)0x0;
                    break;

                case "Byte":
                    binRequestData[0] = Convert.ToByte(Value);
                    break;

                case "Float":
                    byte[] floatBuffer = BitConverter.GetBytes(Convert.ToSingle(Value));
                    // BitConverter uses the host's byte order; reversing the bytes puts the most
                    // significant byte first on a little-endian host.
                    Array.Reverse(floatBuffer);
                    Array.Copy(floatBuffer, 0, binRequestData, 0, Length);
                    break;

                case "Int24":
                    byte[] Int24InBytes = BitConverter.GetBytes(Convert.ToInt32(Value));
                    Array.Reverse(Int24InBytes);
                    // Skips the top byte of the four, so 0x00123456 becomes 12 34 56 when Length
                    // is 3.
                    Array.Copy(Int24InBytes, 1, binRequestData, 0, Length);
                    break;

                case "Int32":
                    byte[] Int32InBytes = BitConverter.GetBytes(Convert.ToInt32(Value));
                    Array.Reverse(Int32InBytes);
                    Array.Copy(Int32InBytes, 0, binRequestData, 0, Length);
                    break;

                case "Int16":
                    byte[] Int16InBytes = BitConverter.GetBytes(Convert.ToInt16(Value));
                    Array.Reverse(Int16InBytes);
                    Array.Copy(Int16InBytes, 0, binRequestData, 0, Length);
                    break;

                case "Packed":
                    string OrgString = (string)Value;
                    OrgString = OrgString.ToUpper();
                    // Each character takes 6 bits, so a Length of 6 gives 48 bits and 8
                    // characters.
                    int orgNoOfBits = Length * 8;
                    int packedStringlength = orgNoOfBits / 6;
                    byte[] toPackedString = new byte[OrgString.Length];
                    char[] trueOrgString = OrgString.ToCharArray();
                    int rsptr = 0;
                    for (int tIndex = 0; tIndex < OrgString.Length; tIndex++)
                        toPackedString[tIndex] = (tIndex < OrgString.Length) ? (byte)trueOrgString[tIndex] : (byte)' ';
                    // Each pass packs four characters into 24 bits and writes 3 bytes, so Length 6
                    // takes two passes. Length has to be a multiple of 3 for the writes to stay
                    // inside binRequestData.
                    for (int jIndex = 0, tIndex = 0; packedStringlength > 0; packedStringlength -= 4)
                    {
                        uint tempVar = 0;
                        for (int outerIndex = 0; outerIndex < 4; outerIndex++)
                        {
                            tempVar <<= 6;
                            // Only the low 6 bits of each character are kept, so 'A' (0x41)
                            // becomes 0x01. Positions past the end of the text get 0x20, the 6-bit
                            // space.
                            tempVar |= ((jIndex < OrgString.Length) ? (toPackedString[jIndex] & (uint)0x3F) : (byte)' ');
                            jIndex++;
                        }
                        byte[] byteToAssign = BitConverter.GetBytes(tempVar);
                        // Bytes 2 down to 0 of the little-endian result give the 24 bits with the
                        // most significant byte first.
                        for (int index = 2; index >= 0; index--)
                        {
                            binRequestData[rsptr] = byteToAssign[index];
                            rsptr++;
                        }
                    }
                    break;

                case "String":
                    // Each character keeps only its low byte. Shorter text leaves zero padding,
                    // and text longer than Length throws IndexOutOfRangeException.
                    char[] usrString = Convert.ToString(Value).ToCharArray();
                    binRequestData = new byte[Length];
                    for (int dataIndex = 0; dataIndex < usrString.Length; dataIndex++)
                        binRequestData[dataIndex] = (byte)usrString[dataIndex];
                    break;

                case "Date":
                    DateTime sDate = Convert.ToDateTime(Value);
                    binRequestData[0] = Convert.ToByte(sDate.Day);
                    binRequestData[1] = Convert.ToByte(sDate.Month);
                    int ir40year = Convert.ToInt32(sDate.Year);
                    // The year is stored as an offset from 1900, so 2015 is stored as 115. Years
                    // outside 1900 to 2155 overflow the byte and throw.
                    int year = ir40year - 1900;
                    binRequestData[2] = Convert.ToByte(year);
                    break;
                default:
                    throw new NotImplementedException("Data Type not implemented");
            }
            return binRequestData;
        }
        public void Unpack(byte[] dataBuffer)
        {
            Guard.CollectionNotNullOrEmpty(dataBuffer, "dataBuffer");
            switch (DataType)
            {
                case "Bool":
                    Value = (dataBuffer[0] == 1);
                    break;
                case "Byte":
                    Value = dataBuffer[0];
                    break;
                case "Float":
                    // The first four bytes are reversed by hand so that BitConverter reads a float
                    // stored most significant byte first on a little-endian host.
                    byte[] bytes = new byte[4];
                    bytes[0] = dataBuffer[3];
                    bytes[1] = dataBuffer[2];
                    bytes[2] = dataBuffer[1];
                    bytes[3] = dataBuffer[0];
                    Value = BitConverter.ToSingle(bytes, 0);
                    break;
                case "Int16":
                    // Reverses the caller's buffer in place and then reads its first two bytes, so
                    // the buffer must hold exactly the two field bytes.
                    Array.Reverse(dataBuffer);
                    Value = BitConverter.ToInt16(dataBuffer, 0);
                    break;
                case "Int24":
                    uint int24 = 0;
                    int int24Value = 0;
                    int int24Index = 0;
                    // Builds the value from the first three bytes, most significant first, so 12
                    // 34 56 gives 0x123456. The result is stored as an unsigned number with no
                    // sign extension.
                    while (int24Index < 3)
                    {
                        int24 <<= 8;
                        int24 |= dataBuffer[int24Value];
                        int24Value++;
                        int24Index++;
                    }
                    Value = int24;
                    break;
                case "Int32":
                    uint int32 = 0;
                    int int32Value = 0;
                    int int32Index = 0;
                    // Works like Int24 over four bytes; the result is boxed as uint, not int.
                    while (int32Index < 4)
                    {
                        int32 <<= 8;
                        int32 |= dataBuffer[int32Value];
                        int32Value++;
                        int32Index++;
                    }
                    Value = int32;
                    break;
                case "Packed":
                    byte[] value = new byte[Length];
                    // Every 3 bytes hold 4 characters, so a Length of 6 gives 8 characters.
                    int noOfChars = (Length * 4) / 3;
                    char[] unPack = new char[noOfChars];
                    Array.Copy(dataBuffer, 0, value, 0, value.Length);
                    int indVal = 0;
                    int indOrg = 0;
                    while (indOrg < value.Length)
                    {
                        int loopLimit = indOrg + 3;
                        uint packTemp = 0;
                        for (; indOrg < loopLimit; indOrg++)
                        {
                            packTemp <<= 8;
                            packTemp |= value[indOrg];
                        }
                        // Shifting the 24 bits to the top of the word lets each pass take the top
                        // 6 bits with the mask and a shift of 26.
                        packTemp <<= 8;
                        for (int indEx = 0; indEx < 4; indEx++)
                        {
                            byte valueTemp = Convert.ToByte((packTemp & 0xFC000000) >> 26);
                            // A 6-bit code without bit 0x20 set is moved up by 0x40 into the
                            // letter range, so 0x01 reads back as 'A'. Codes with 0x20 set, such
                            // as the 0x20 padding, stay as space, digits or punctuation.
                            valueTemp = (valueTemp & 0x20) == 0x20 ? valueTemp : (byte)(valueTemp | 0x40);
                            unPack[indVal] = (char)valueTemp;
                            packTemp <<= 6;
                            indVal++;
                        }
                    }
                    Value = new string(unPack).TrimEnd(null);
                    break;
                case "String":
                    char[] sCharArray = new char[dataBuffer.Length];
                    for (int i = 0; i < dataBuffer.Length; i++)
                        sCharArray[i] = (char)dataBuffer[i];
                    string answer = new string(sCharArray);
                    // Spaces and NUL bytes are removed from both ends.
                    Value = answer.Trim(' ', '\0');
                    break;
                case "Date":
                    DeviceDateTimeFormatter formatter = new DeviceDateTimeFormatter();
                    // The three bytes are day, month and year in that order, each mapped through
                    // the formatter before DateTime builds the value.
                    int Date = formatter.DayFormatter(dataBuffer[0]);
                    int Month = formatter.MonthFormatter(dataBuffer[1]);
                    int Year = formatter.YearFormatter(dataBuffer[2]);
                    Value = new DateTime(Year, Month, Date);
                    break;
                default:
                    throw new Exception("Case not found Invalid or uncompleted data type " + DataType.ToString());
            }
        }
    }
}
