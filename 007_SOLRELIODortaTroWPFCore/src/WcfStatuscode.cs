/*
 * Wraps a uint status code as a data contract. It provides value equality through the == and !=
 * operators, ordering by the raw code, and bit tests for uncertain and error states. It also
 * converts to and from Common.StatusCode.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;
using SOLRELIO.Common;
using Util = SOLRELIO.Util;
using Common = SOLRELIO.Common;
#endregion

namespace SOLRELIO.DortaTro.WPFCore
{
    [DataContract]
    public class WcfStatusCode
    {
        private uint _Code;

        [DataMember]
        public uint Code
        {
            get { return _Code; }
            set { _Code = value; }
        }
      
        public WcfStatusCode()
        {
        }

        public WcfStatusCode(uint code)
        {
            _Code = code;
        }
      
        public WcfStatusCode(Exception e, uint code)
        {
            _Code = code;
        }
      
        [DataMember]
        public static WcfStatusCode Good
        {
            // Good and Bad build a new instance on every read, so compare them with == rather than
            // by reference.
            get { return new WcfStatusCode(0u); }
        }

        [DataMember]
        public static WcfStatusCode Bad
        {
            get { return new WcfStatusCode(5100u); }
        }

        /// <summary>
        /// Equals and GetHashCode keep object identity. Two instances with equal codes match under
        /// == but not under Equals or as dictionary keys.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
       
        public static bool operator !=(WcfStatusCode a, WcfStatusCode b)
        {
            return !(a == b);
        }

        public static bool operator !=(WcfStatusCode a, uint b)
        {
            return !(a == b);
        }

        public static bool operator ==(WcfStatusCode a, WcfStatusCode b)
        {
            // Two nulls are equal, and a null is unequal to any instance. The uint overload below
            // treats a null instance as unequal to every number, including 0.
            if ((object)a == null || (object)b == null)
            {
                return (object)a == (object)b;
            }
            return a._Code == b._Code;
        }

        public static bool operator ==(WcfStatusCode a, uint b)
        {
            return (object)a != null && a._Code == b;
        }

        /// <summary>
        /// Both operands must be non-null, since their codes are read directly.
        /// </summary>
        public static bool operator <(WcfStatusCode a, WcfStatusCode b)
        {
            return a._Code < b._Code;
        }
      
        public static bool operator >(WcfStatusCode a, WcfStatusCode b)
        {
            return a._Code > b._Code;
        }

        public static explicit operator uint (WcfStatusCode code)
        {
            // A null instance converts to 0u, so IsUncertain(null) returns false while IsGood and
            // IsError throw on null.
            return ((object)code == null ? 0u : code.Code);
        }

        public static implicit operator WcfStatusCode(uint code)
        {
            return (new WcfStatusCode(code));
        }

        public static bool IsGood(WcfStatusCode code)
        {
            return (code.Code == 0);
        }

        public static bool IsGood(uint code)
        {
            return (code == 0);
        }

        public static bool IsUncertain(WcfStatusCode code)
        {
            // Tests bit 30 alone, so 0xC0000000 counts as both uncertain and error. IsGood holds
            // only for exactly 0.
            return (((uint)code & 0x40000000u) == 0x40000000u);
        }

        public static bool IsError(WcfStatusCode code)
        {
            return ((code.Code & 0x80000000u) == 0x80000000u);

        }

        public override string ToString()
        {
            return string.Format("Status Code = {0}", _Code);
        }


        public Common.StatusCode CloneToStatusCode()
        {
            return new Common.StatusCode((int)this.Code);
        }

        public static WcfStatusCode CloneToWcfStatusCode(Common.StatusCode status)
        {
            WcfStatusCode code = new WcfStatusCode();
            code.Code = (uint)status.Code;
            return code;

        }
    }
}
