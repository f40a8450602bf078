/*
 * Describes one HART parameter through plain settable properties: name, source, data type string,
 * byte length, value, group, index, and flags for caching and Modbus-over-HART use.
 * HartParameter's tag constructor copies Name, Length and DataType from a tag and keeps the tag
 * itself. DataType has to be one of the names Pack and Unpack switch on, because Unpack throws on
 * any other name.
 */
using System;

namespace SOLRELIO.HART
{
    public class HartParameterTag
    {
        #region Member variable
        private string _Name;
        private string _Source;
        private string _DataType;
        /// <summary>
        /// This is the byte count. For Packed, Unpack reads three bytes at a time, so a Length that
        /// is not a multiple of three reads past its copy of the buffer and throws.
        /// </summary>
        private int _Length;
        private object _Value;
        private string _Group;
        private int _Index;
        private bool _IsCacheable;
        private bool _UseModbusOverHart;
        #endregion

        #region Properties
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Source
        {
            get { return _Source; }
            set { _Source = value; }
        }

        public string DataType
        {
            get { return _DataType; }
            set { _DataType = value; }
        }

        public int Length
        {
            get { return _Length; }
            set { _Length = value; }
        }

        public object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public string Group
        {
            get { return _Group; }
            set { _Group = value; }
        }

        public int Index
        {
            get { return _Index; }
            set { _Index = value; }
        }

        public bool IsCacheable
        {
            get { return _IsCacheable; }
            set { _IsCacheable = value; }
        }

        public bool UseModbusOverHart
        {
            get { return _UseModbusOverHart; }
            set { _UseModbusOverHart = value; }
        }
    }
    #endregion
}
