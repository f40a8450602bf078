/*
 * Holds one HART parameter's name, byte length, type name and value, and converts between that
 * value and its wire bytes. Pack turns Value into a buffer of Length bytes laid out according to
 * the DataType string and keeps that buffer in Data. Unpack reads a received buffer back into
 * Value using the same DataType. A parameter is built either from a HartParameterTag, copying its
 * name, length and type, or from those values given directly. Numeric types are byte-reversed
 * relative to BitConverter, which makes them big-endian on a little-endian host. Packed text uses
 * six bits per character, four characters to every three bytes.
 */
using System;
using System.Text;
using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Client;

namespace SOLRELIO.HART
{
    public class HartParameter
    {
        #region var
        HartParameterTag _Tag;
        string _Name;
        object _Value;
        int _Length;
        string _DataType;
        /// <summary>
        /// Holds the last buffer produced by Pack, or whatever the Data setter assigned; Unpack
        /// does not update it.
        /// </summary>
        byte[] _Data;
        #endregion

        #region prop
        public string Name
        {
            get { return _Name; }
        }
        public object Value
        {
            get
            { return _Value; }
            set { _Value = value; }
        }
        public int Length
        {
            get { return _Length; }
        }
        public string DataType
        {
            get
            { return _DataType; }
            set { _DataType = value; }
        }
        public byte[] Data
        {
            get
            { return _Data; }
            set { _Data = value; }
        }
        #endregion

        #region Constructor
        public HartParameter(HartParameterTag tag)
        {
            _Tag = tag;
            _Name = tag.Name;
            _Length = tag.Length;
            _DataType = tag.DataType;
        }
        /// <summary>
        /// Value stays null here; if Pack later converts it, the Convert methods turn null into 0
        /// or false for the numeric and Bool types.
        /// </summary>
        public HartParameter(string name, int length, string hartDataType)
        {
            Guard.StringNotNullOrEmpty(name, "name");
            Guard.ArgumentNotNull(length, "length");
            Guard.StringNotNullOrEmpty(name, "name");
            _Name = name;
            _Length = length;
            _DataType = hartDataType;
        }
        public HartParameter(string name, int length, string hartDataType, object value)
        {
            Guard.StringNotNullOrEmpty(name, "name");
            Guard.StringNotNullOrEmpty(hartDataType, "hartDataType");
            Guard.ArgumentNotNull(length, "length");
            _Name = name;
            _Length = length;
            _DataType = hartDataType;
            _Value = value;
        }
        #endregion
        #region function
        public byte[] Pack()
        {
            // The buffer starts zero-filled, so any byte a case does not write stays 0, and the
            // buffer is stored and returned as it stands if a conversion throws.
            byte[] data = new byte[_Length];
            // The empty catch below swallows any exception raised in the switch, including a value
            // out of range for its type and the NotImplementedException for an unknown DataType.
            try
            {
                switch (_DataType)
                {

                    case "Bool":
                        // Any value that converts to true becomes 1; everything else becomes 0.
                        data[0] = (Convert.ToBoolean(_Value) == true) ? (byte)1 : (byte)0;
                        break;
                    case "Byte":
                        data[0] = Convert.ToByte(_Value);
                        break;
                    case "Float":
                        {
                            // The four IEEE single bytes are reversed to big-endian, so on a
                            // little-endian host 1.0 packs as 3F 80 00 00; the first Length bytes
                            // are then copied.
                            byte[] float_data = BitConverter.GetBytes(Convert.ToSingle(_Value));
                            Array.Reverse(float_data, 0, float_data.Length);
                            Array.Copy(float_data, 0, data, 0, _Length);
                        }
                        break;
                    case "Int24":
                        {
                            // The int is reversed to big-endian and its first Length bytes are
                            // copied, so for Length 3 these are the three most significant bytes
                            // of the 32-bit value.
                            byte[] int32_data = BitConverter.GetBytes(Convert.ToInt32(_Value));
                            Array.Reverse(int32_data, 0, int32_data.Length);
                            Array.Copy(int32_data, 0, data, 0, _Length);
                            break;
                        }
                    case "UInt32":
                    case "Int32":
                        {
                            // Going through Int64 lets UInt32 values above int.MaxValue wrap to
                            // the same bit pattern: 4294967295 becomes -1 and packs as FF FF FF
                            // FF.
                            byte[] int32_data = BitConverter.GetBytes((int)Convert.ToInt64(_Value));
                            Array.Reverse(int32_data, 0, int32_data.Length);
                            Array.Copy(int32_data, 0, data, 0, _Length);
                            break;
                        }

                    case "Int16":
                        {
                            byte[] int16_data = BitConverter.GetBytes(Convert.ToInt16(_Value));
                            Array.Reverse(int16_data, 0, int16_data.Length);
                            Array.Copy(int16_data, 0, data, 0, _Length);
                        }
                        break;
                    case "Packed":
                        {
                            string strVal = String.Empty;
                            if (_Value != null)
                               strVal = _Value.ToString();
                            strVal = strVal.ToUpper();
                            // Each character takes six bits: Length 6 gives 48 / 6 = 8 characters,
                            // handled in groups of four that each fill three bytes.
                            int num_indx = (_Length * 8) / 6;
                            byte[] num = new byte[strVal.Length];
                            char[] strPackChar = strVal.ToCharArray();
                            int p = 0;
                            for (int i = 0; i < strVal.Length; i++)
                                num[i] = (i < strVal.Length) ? (byte)strPackChar[i] : (byte)0x20;

                            // Each pass packs four characters into the low 24 bits of num2 and
                            // pads positions past the end of the string with 0x20. The loop runs
                            // only while num_indx stays positive, so characters beyond the
                            // computed count are dropped.
                            for (int i = 0; num_indx > 0; num_indx -= 4)
                            {
                                UInt32 num2 = 0;
                                for (int j = 0; j < 4; j++)
                                {
                                    num2 <<= 6;
                                    if (i < strVal.Length)
                                        num2 |= (UInt32)(num[i] & 0x3F);
                                    else
                                        num2 |= 0x20;
                                    i++;
                                }
                                byte[] ch_2 = BitConverter.GetBytes(num2);
                                // Writing ch_2 from index 2 down to 0 puts the 24 bits into data
                                // in big-endian order on a little-endian host; the fourth byte is
                                // skipped, and it is zero because num2 holds only 24 bits.
                                for (int k = 2; k >= 0; k--)
                                {
                                    data[p] = ch_2[k];
                                    p++;
                                }
                            }

                        }
                        break;
                    case "String":
                        {
                            // Each character is cut to its low eight bits and bytes past the text
                            // stay zero; text longer than Length fails at index Length, the catch
                            // absorbs that, and the result holds the first Length characters.
                            char[] ch_array = Convert.ToString(_Value).ToCharArray();
                            data = new byte[_Length];
                            for (int z = 0; z < ch_array.Length; z++)
                                data[z] = (byte)ch_array[z];
                        }
                        break;
                    case "Date":
                        {

                            DateTime Date = Convert.ToDateTime(_Value);
                            int yr;
                            // The layout is day, month, then year minus 1900, one byte each; that
                            // difference must lie in 0..255 or Convert.ToByte throws and the year
                            // byte stays zero.
                            data[0] = Convert.ToByte(Date.Day);
                            data[1] = Convert.ToByte(Date.Month);
                            yr = Convert.ToInt32(Date.Year);
                            yr = yr - 1900;
                            data[2] = Convert.ToByte(yr);
                        }
                        break;
                    case "UInt16":
                        {
                            byte[] uint16_data = BitConverter.GetBytes(Convert.ToUInt16(_Value));
                            Array.Reverse(uint16_data, 0, uint16_data.Length);
                            Array.Copy(uint16_data, 0, data, 0, _Length);
                            break;
                        }
                    default:
                        throw new NotImplementedException("Data Type not implemented");

                }
            }
            catch (Exception)
            {
            }
            _Data = data;
            return data;
        }


        public void Unpack(byte[] dataBuffer)
        {
            // Unpack does not catch anything, unlike Pack: a null, empty or too-short buffer, or
            // an unknown DataType, throws to the caller.
            Guard.CollectionNotNullOrEmpty(dataBuffer, "dataBuffer");

            switch (_DataType)
            {

                case "Bool":
                    // Only a byte of exactly 1 reads as true; 2 or 0xFF read as false.
                    _Value = (dataBuffer[0] == 1) ? true : false;
                    break;
                case "Byte":
                    _Value = dataBuffer[0];
                    break;
                case "Float":
                    {
                        // The first four bytes are taken as big-endian and reversed into
                        // BitConverter's order, so 3F 80 00 00 reads as 1.0.
                        byte[] SingleByte = new byte[4];
                        SingleByte[0] = dataBuffer[3];
                        SingleByte[1] = dataBuffer[2];
                        SingleByte[2] = dataBuffer[1];
                        SingleByte[3] = dataBuffer[0];
                        _Value = BitConverter.ToSingle(SingleByte, 0);
                    }

                    break;
                case "Int16":
                    {
                        // Array.Reverse reverses the caller's whole buffer in place, and ToInt16
                        // then reads indexes 0 and 1. Only a two-byte buffer therefore gives the
                        // big-endian value: 01 02 becomes 258.
                        Array.Reverse(dataBuffer);
                        _Value = BitConverter.ToInt16(dataBuffer, 0);
                    }
                    break;
                case "Int24":
                    {
                        // The three bytes are accumulated most significant first into a UInt32, so
                        // 01 02 03 gives 66051; the sign is not extended.
                        UInt32 num = 0;
                        int i = 0;
                        for (int j = 0; j < 3; j++)
                        {
                            num = (UInt32)(num << 8);
                            num = (UInt32)(num | dataBuffer[i]);
                            i++;
                        }
                        _Value = num;
                        break;
                    }
                case "UInt32":
                case "Int32":
                    {
                        // Int32 and UInt32 both read four bytes big-endian and store a UInt32, so
                        // FF FF FF FF yields 4294967295 even for Int32.
                        UInt32 num = 0;
                        int i = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            num = (UInt32)(num << 8);
                            num = (UInt32)(num | dataBuffer[i]);
                            i++;
                        }
                        _Value = num;
                        break;
                    }

                case "Packed":
                    {

                        byte[] uint8 = new byte[_Length];
                        // Every three bytes carry four six-bit characters, so Length 6 gives 8
                        // characters.
                        int j = (_Length * 4) / 3;
                        char[] ascii = new char[j];

                        System.Array.Copy(dataBuffer, 0, uint8, 0, uint8.Length);

                        int i = 0;
                        for (int z = 0; z < uint8.Length; z = z + 3)
                        {
                            UInt32 num = 0;
                            for (int j1 = z; j1 < z + 3; j1++)
                            {
                                num = (uint)(num << 8);
                                num = (uint)(num | uint8[j1]);
                            }
                            // Shifting the 24 bits to the top of the word lets each pass take the
                            // highest six bits and then shift them out.
                            num = (uint)(num << 8);
                            for (int j1 = 0; j1 < 4; j1++)
                            {
                                byte b = (byte)((num & 0xFC000000) >> (24 + 2));
                                // A six-bit code without bit 0x20 gets 0x40 ORed in, so 0x01
                                // becomes 'A'; a code with 0x20 set is kept as is, so 0x20 stays a
                                // space and 0x30 stays '0'.
                                b = (b & 0x20) == 0x20 ? b : (byte)((byte)b | 0x40);
                                ascii[i] = (char)b;
                                num = num << 6;
                                i++;
                            }
                        }

                        // TrimEnd(null) removes trailing white space, including the 0x20 padding
                        // written by Pack.
                        var stringvalue = new string(ascii).TrimEnd(null);
                        _Value = stringvalue;

                        break;
                    }
                case "String":
                    {
                        char[] _ascii = new char[dataBuffer.Length] ;
                        for (int i = 0; i < dataBuffer.Length; i++)
                            _ascii[i] = (char)dataBuffer[i];
                        var stringvalue = new string(_ascii);
                        // Spaces and NUL bytes are removed from both ends, including any zero fill
                        // left by Pack.
                        _Value = stringvalue.Trim(new char[] { ' ', '\0' });
                        break;
                    }
                case "Date":
                    {
                        DeviceDateTimeFormatter formatter = new DeviceDateTimeFormatter();
                        int DI, MI, YI;
                        // The three bytes are read as day, month and year, in the order Pack
                        // writes them; DeviceDateTimeFormatter maps each one, and an invalid
                        // combination makes the DateTime constructor throw.
                        DI = formatter.DayFormatter(dataBuffer[0]);
                        MI = formatter.MonthFormatter(dataBuffer[1]);
                        YI = formatter.YearFormatter(dataBuffer[2]);
                        _Value = new DateTime(YI, MI, DI);
                        break;
                    }
                case "UInt16":
                    {
                        // As with Int16, the caller's buffer is reversed in place, so a two-byte
                        // buffer 00 FF reads as 255.
                        Array.Reverse(dataBuffer);
                        _Value = BitConverter.ToUInt16(dataBuffer, 0);
                        break;
                    }
                default:
                    throw new Exception("Case not found Invalid or uncompleted data type " + DataType .ToString());

            }
        }
        #endregion

    }
}
