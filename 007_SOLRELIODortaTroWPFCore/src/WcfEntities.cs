/*
 * Defines the service-side item value and item result types and their conversions to
 * SOLRELIO.Data.ItemValue and ItemValueResult. WcfItemValue adds a value, quality and timestamp
 * flags, a timestamp, a unit and a label to the identifier fields inherited from
 * WcfItemIdentifier. WcfItemValueResult adds a uint status code and a Common.DiagnosticInfo. Each
 * clone method builds a new target and assigns member by member, so a member added on one side has
 * to be mapped in both directions by hand. Status codes cross between the uint here and the int
 * Code on the Data side through casts that keep the bits.
 */
#region CDS Using Statements
using System;
using System.Runtime.Serialization;
using Util = SOLRELIO.Util;

using DataAccess = SOLRELIO.DataAccess;
#endregion
namespace SOLRELIO.DortaTro.WPFCore
{
    [DataContract]
    public class WcfItemValue : WcfItemIdentifier
    {
        private object m_Value;
        private bool m_QualitySpecified;
        /// <summary>
        /// Objects built by a constructor start at DateTime.MinValue, and unit and label start as
        /// empty strings. DataContractSerializer skips field initializers, so members missing from
        /// a message stay at their type default, which is null for the strings.
        /// </summary>
        private DateTime m_Timestamp = DateTime.MinValue;
        private bool m_TimestampSpecified;
        private string _unit = string.Empty;
        private string _label = string.Empty;

        /// <summary>
        ///  Initializes a new instance of the <c><see cref="WcfItemValue"/></c> class.
        /// </summary>
        public WcfItemValue()
        {
        }
        /// <summary>
        ///  Initializes a new instance of the <c><see cref="WcfItemValue"/></c> class.
        /// </summary>
        /// <param name="item">itemIdentifier</param>
        public WcfItemValue(WcfItemIdentifier item) 
        {
            // A null item leaves every identifier field at its default rather than throwing. This
            // overload does not chain to base(item), so the base default constructor runs first.
            if (item != null)
            {
                Name = item.Name;
                ItemPath = item.ItemPath;
                ClientHandle =  item.ClientHandle;
                ServerHandle = item.ServerHandle;     
            }
        }

        /// <summary>
        ///  Initializes a new instance of the <c><see cref="WcfItemValue"/></c> class.
        /// </summary>
        /// <param name="itemName"> item name </param>
        public WcfItemValue(string itemName) : base(itemName)
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <c><see cref="WcfItemValue"/></c> class.
        /// </summary>
        /// <param name="itemName">item name </param>
        /// <param name="value"> item value </param>
        public WcfItemValue(string itemName, object value)
          : base(itemName)
        {
            // QualitySpecified and TimestampSpecified stay false here, and Timestamp stays at
            // MinValue.
            Value = value;
        }

        /// <summary>
        ///  Initializes a new instance of the <c><see cref="WcfItemValue"/></c> class.
        /// </summary>
        /// <param name="item"> WCF item Value </param>
        public WcfItemValue(WcfItemValue item) : base(item)
        {
            // The identifier fields come from base(item), and the value, quality flag and
            // timestamp fields are copied here.
            if (item != null)
            {
                Value = item.Value;
                QualitySpecified = item.QualitySpecified;
                Timestamp = item.Timestamp;
                TimestampSpecified = item.TimestampSpecified;
            }
        }

        public override string ToString()
        {
            // Joins Name and the value text with no separator and prints "Null" for a null value.
            // For example, Name "T1" with value 5 gives "T15".
            return Name + (Value == null ? "Null" : Value.ToString());
        }

        /// <summary>
        /// Copies the four identifier fields and the six value fields onto a new ItemValue.
        /// </summary>
        public SOLRELIO.Data.ItemValue CloneToItemValue()
        {
            SOLRELIO.Data.ItemValue itemValue = new SOLRELIO.Data.ItemValue();
            itemValue.ClientHandle = this.ClientHandle;
            itemValue.ItemPath = this.ItemPath;
            itemValue.Name = this.Name;
            itemValue.ServerHandle = this.ServerHandle;
            itemValue.Label = this.Label;
            itemValue.QualitySpecified = this.QualitySpecified;
            itemValue.Timestamp = this.Timestamp;
            itemValue.TimestampSpecified = this.TimestampSpecified;
            itemValue.Unit = this.Unit;
            itemValue.Value = this.Value;
            return itemValue;
        }

        /// <summary>
        /// itemValue must be non-null. WcfItemValueCollection.CloneWcfItemValueCollection filters
        /// out null entries before calling this.
        /// </summary>
        public static WcfItemValue CloneToWcfItemValue(SOLRELIO.Data.ItemValue itemValue)
        {
            WcfItemValue wcfItemValue = new WcfItemValue();
            wcfItemValue.ServerHandle =  itemValue.ServerHandle;
            wcfItemValue.ClientHandle =  itemValue.ClientHandle;
            wcfItemValue.ItemPath = itemValue.ItemPath;
            wcfItemValue.Label = itemValue.Label;
            wcfItemValue.Name = itemValue.Name;
            wcfItemValue.QualitySpecified = itemValue.QualitySpecified;
            wcfItemValue.ServerHandle = itemValue.ServerHandle;
            wcfItemValue.Timestamp = itemValue.Timestamp;
            wcfItemValue.TimestampSpecified = itemValue.TimestampSpecified;
            wcfItemValue.Unit = itemValue.Unit;
            wcfItemValue.Value = itemValue.Value;
            return wcfItemValue;
        }
      
        #region [Members]
        /// <summary>
        /// Typed as object, so the data contract serializer can only send values whose runtime
        /// types it knows.
        /// </summary>
        [DataMember]
        public object Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
      
        /// <summary>
        /// Carried next to the value as a separate flag. Nothing in this class derives it or
        /// TimestampSpecified from Value or Timestamp.
        /// </summary>
        [DataMember]
        public bool QualitySpecified
        {
            get { return m_QualitySpecified; }
            set { m_QualitySpecified = value; }
        }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        [DataMember]
        public DateTime Timestamp
        {
            get { return m_Timestamp; }
            set { m_Timestamp = value; }
        }

        [DataMember]
        public bool TimestampSpecified
        {
            get { return m_TimestampSpecified; }
            set { m_TimestampSpecified = value; }
        }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        [DataMember]
        public string Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        [DataMember]
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }



        #endregion
    }

    [DataContract]
    public class WcfItemValueResult : WcfItemValue
    {

        private uint m_StatusCode;
        private SOLRELIO.Common.DiagnosticInfo m_DiagnosticInfo;

      
        public WcfItemValueResult()
        {
            // 0 is the code that WcfStatusCode.IsGood treats as good.
            this.StatusCode = 0;
        }

        public WcfItemValueResult(WcfItemIdentifier item)
            : base(item)
        {
        }

        /// <summary>
        /// Routes the name through a temporary WcfItemIdentifier, so the identifier-copy
        /// constructor of WcfItemValue fills the fields.
        /// </summary>
        public WcfItemValueResult(string name)
            : base(new WcfItemIdentifier(name))
        {
        }

        public WcfItemValueResult(WcfItem item)
            : base(item)
        {
        }


        /// <summary>
        /// For a WcfItemValueResult argument, the WcfItemValue copy constructor is the more
        /// specific base overload. Status and diagnostic info are added after it runs.
        /// </summary>
        public WcfItemValueResult(WcfItemValueResult item)
            : base(item)
        {
            if (item != null)
            {
                StatusCode = item.StatusCode;
                DiagnosticInfo = item.DiagnosticInfo;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <c><see cref="WcfItemValueResult"/></c> class.
        /// </summary>
        /// <param name="itemName">The item name.</param>
        /// <param name="statusCode">The status code.</param>
        public WcfItemValueResult(string itemName, uint statusCode)
            : base(itemName)
        {
            this.StatusCode = statusCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WcfItemValueResult"/> class.
        /// </summary>
        /// <param name="itemName">The item name.</param>
        /// <param name="statusCode">The status code.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        public WcfItemValueResult(string itemName, uint statusCode, SOLRELIO.Common.DiagnosticInfo diagnosticInfo)
            : base(itemName)
        {
            this.StatusCode = statusCode;
            m_DiagnosticInfo = diagnosticInfo;
        }

        /// <summary>
        /// Initializes a new instance of the <c><see cref="WcfItemValueResult"/></c> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="statusCode">The status code.</param>
        public WcfItemValueResult(WcfItemIdentifier item, uint statusCode)
            : base(item)
        {
            this.StatusCode = statusCode;
        }

        /// <summary>
        /// Initializes a new instance of the <c><see cref="WcfItemValueResult"/></c> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="statusCode">The status code.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        public WcfItemValueResult(WcfItemIdentifier item, uint statusCode, SOLRELIO.Common.DiagnosticInfo diagnosticInfo)
            : base(item)
        {
            this.StatusCode = statusCode;
            m_DiagnosticInfo = diagnosticInfo;
        }

        [DataMember]
        public uint StatusCode
        {
            get { return m_StatusCode; }
            set { m_StatusCode = value; }
        }

        /// <summary>
        /// Not marked DataMember, so this info is left out when the result goes through the data
        /// contract serializer. It travels only through the constructors and the clone methods.
        /// </summary>
        public SOLRELIO.Common.DiagnosticInfo DiagnosticInfo
        {
            get { return m_DiagnosticInfo; }
            set { m_DiagnosticInfo = value; }
        }

        /// <summary>
        /// Delegates the test to Common.StatusCode.IsGood on the raw uint code.
        /// </summary>
        public bool IsSuccess()
        {
            if(SOLRELIO.Common.StatusCode.IsGood(this.StatusCode))
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            // Unlike the base ToString, this puts " = " between name and value, for example "T1 =
            // 5".
            return this.Name + " = " + ((this.Value == null) ? "Null" : this.Value.ToString());
        }

        /// <summary>
        /// Fills a new ItemValueResult member by member. The status is written into the new
        /// result's existing StatusCode object rather than replacing it.
        /// </summary>
        public SOLRELIO.Data.ItemValueResult CloneToItemValueResult()
        {
            SOLRELIO.Data.ItemValueResult itemValueResult = new SOLRELIO.Data.ItemValueResult();
            itemValueResult.ClientHandle = this.ClientHandle;
            itemValueResult.ItemPath = this.ItemPath;
            itemValueResult.Name = this.Name;
            itemValueResult.ServerHandle = this.ServerHandle;
            itemValueResult.Label = this.Label;
            itemValueResult.QualitySpecified = this.QualitySpecified;
            itemValueResult.Timestamp = this.Timestamp;
            itemValueResult.TimestampSpecified = this.TimestampSpecified;
            itemValueResult.Unit = this.Unit;
            itemValueResult.Value = this.Value;
            itemValueResult.DiagnosticInfo = this.DiagnosticInfo;
            // unchecked keeps all 32 bits, so a status of 0x80000000 is stored as int.MinValue.
            itemValueResult.StatusCode.Code = unchecked((int)this.StatusCode);
            return itemValueResult;
        }

        /// <summary>
        /// itemValueResult and its StatusCode must be non-null, since both are dereferenced.
        /// </summary>
        public static WcfItemValueResult CloneToWcfItemValueResult(SOLRELIO.Data.ItemValueResult itemValueResult)
        {
            WcfItemValueResult wcfItemValueResult = new WcfItemValueResult();
            wcfItemValueResult.ClientHandle = itemValueResult.ClientHandle;
            wcfItemValueResult.ItemPath = itemValueResult.ItemPath;
            wcfItemValueResult.Name = itemValueResult.Name;
            wcfItemValueResult.ServerHandle =  itemValueResult.ServerHandle;
            wcfItemValueResult.ClientHandle =  itemValueResult.ClientHandle;
            wcfItemValueResult.DiagnosticInfo = itemValueResult.DiagnosticInfo;
            wcfItemValueResult.ItemPath = itemValueResult.ItemPath;
            wcfItemValueResult.Label = itemValueResult.Label;
            wcfItemValueResult.Name = itemValueResult.Name;
            wcfItemValueResult.QualitySpecified = itemValueResult.QualitySpecified;
            wcfItemValueResult.ServerHandle = itemValueResult.ServerHandle;
            wcfItemValueResult.Timestamp = itemValueResult.Timestamp;
            wcfItemValueResult.TimestampSpecified = itemValueResult.TimestampSpecified;
            wcfItemValueResult.Unit = itemValueResult.Unit;
            wcfItemValueResult.Value = itemValueResult.Value;
            // The cast back to uint restores the bit pattern written by CloneToItemValueResult, so
            // in an unchecked build -2147483648 returns as 0x80000000.
            wcfItemValueResult.StatusCode = (uint)itemValueResult.StatusCode.Code;
            return wcfItemValueResult;
        }

    }
}
