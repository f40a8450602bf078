using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SOLRELIO.Common;
using SOLRELIO.Data;
using System.Collections.ObjectModel;
using System.Text;

namespace SOLRELIO.DortaTro.WPFCore
{

    #region DataItem classes

    /// <summary>
    /// This WCF Data Item is a lightweight class, used to transport the item identifier (name and path).
    /// </summary>
    [DataContract()]
    public class WcfItemIdentifier : ICloneable
    {
        #region Class variables

        private string m_ItemName;
        private string m_ItemPath;
        private object m_ClientHandle;
        private object m_ServerHandle;

        #endregion

        #region MS Serialization.DataMember properties

        /// <summary>
        /// Item name property
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return m_ItemName; }
            set { m_ItemName = value; }
        }

        /// <summary>
        /// Item path property
        /// </summary>
        [DataMember]
        public string ItemPath
        {
            get { return m_ItemPath; }
            set { m_ItemPath = value; }
        }

        /// <summary>
        /// Client handle property
        /// </summary>
        [DataMember]
        public object ClientHandle
        {
            get { return m_ClientHandle; }
            set { m_ClientHandle = value; }
        }

        /// <summary>
        /// Item server handle
        /// </summary>
        [DataMember]
        public object ServerHandle
        {
            get { return m_ServerHandle; }
            set { m_ServerHandle = value; }
        }

        /// <summary>
        /// Lookup key made of the name and the path separated by CR LF. A null part is written as
        /// the text "null", so a null name and a name equal to "null" give the same key.
        /// </summary>
        public string Key
        {
            get
            {
                return new StringBuilder(64)
                            .Append(Name == null ? "null" : Name).Append("\r\n")
                            .Append(ItemPath == null ? "null" : ItemPath)
                            .ToString();
            }
        }
        #endregion

        #region Constructors

        public WcfItemIdentifier() { }

        public WcfItemIdentifier(string itemName)
        {
            ItemPath = null;
            Name = itemName;
        }

        public WcfItemIdentifier(string itemPath, string itemName)
        {
            ItemPath = itemPath;
            Name = itemName;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="itemID"></param>
        public WcfItemIdentifier(WcfItemIdentifier itemID)
        {
            if (itemID != null)
            {
                ItemPath = itemID.ItemPath;
                Name = itemID.Name;
                ClientHandle = itemID.ClientHandle;
                ServerHandle = itemID.ServerHandle;
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Create a shallow copy of this object
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion // ICloneable Members
    }


    /// <summary>
    /// Class representing an item with associated item properties. When used to add items to the server, 
    /// the Name and Path property can contain the hierarchical or unhierarchical identifier depending on whether
    /// the server is flat or hierarchical.
    /// </summary>
    [DataContract()]
    public class WcfItem : WcfItemIdentifier
    {
        #region Class variables

        private Type m_ReqType;
        private int m_MaxAge;
        private bool m_MaxAgeSpecified;
        /// <summary>
        /// Active defaults to true, while its ActiveSpecified flag defaults to false.
        /// </summary>
        private bool m_Active = true;
        private bool m_ActiveSpecified;
        private float m_Deadband;
        private bool m_DeadbandSpecified;
        private int m_SamplingRate;
        private bool m_SamplingRateSpecified;

        #endregion

        #region MS Serialization.DataMember properties

        /// <summary>
        /// Requested data type
        /// </summary>
        [DataMember]
        public Type ReqType
        {
            get { return m_ReqType; }
            set { m_ReqType = value; }
        }

        /// <summary>
        /// MaxAge property
        /// </summary>
        [DataMember]
        public int MaxAge
        {
            get { return Convert.ToInt32(m_MaxAge); }
            set { m_MaxAge = value; }
        }

        /// <summary>
        /// MaxAgeSpecified property
        /// </summary>
        [DataMember]
        public bool MaxAgeSpecified
        {
            get { return m_MaxAgeSpecified; }
            set { m_MaxAgeSpecified = value; }
        }

        /// <summary>
        /// Deadband property
        /// </summary>
        [DataMember]
        public float Deadband
        {
            get { return Convert.ToSingle(m_Deadband); }
            set { m_Deadband = value; }
        }
        /// <summary>
        /// DeadbandSpecified property
        /// </summary>
        [DataMember]
        public bool DeadbandSpecified
        {
            get { return m_DeadbandSpecified; }
            set { m_DeadbandSpecified = value; }
        }

        /// <summary>
        /// Active property
        /// </summary>
        [DataMember]
        public bool Active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }

        /// <summary>
        /// ActiveSpecified property
        /// </summary>
        [DataMember]
        public bool ActiveSpecified
        {
            get { return m_ActiveSpecified; }
            set { m_ActiveSpecified = value; }
        }

        /// <summary>
        /// Sampling rate property
        /// </summary>
        [DataMember]
        public int SamplingRate
        {
            get { return m_SamplingRate; }
            set { m_SamplingRate = value; }
        }
        /// <summary>
        /// SamplingRateSpecified property
        /// </summary>
        [DataMember]
        public bool SamplingRateSpecified
        {
            get { return m_SamplingRateSpecified; }
            set { m_SamplingRateSpecified = value; }
        }
        #endregion

        #region Constructors

        public WcfItem()
        { }

        /// <summary>
        /// Copies only the identifier fields. The other settings keep their defaults.
        /// </summary>
        public WcfItem(WcfItemIdentifier itemID)
        {
            if (itemID != null)
            {
                ItemPath = itemID.ItemPath;
                Name = itemID.Name;
                ClientHandle = itemID.ClientHandle;
                ServerHandle = itemID.ServerHandle;
            }
        }

        public WcfItem(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="item"></param>
        public WcfItem(WcfItem item) : base(item)
        {
            if (item != null)
            {
                ReqType = item.ReqType;
                MaxAge = item.MaxAge;
                MaxAgeSpecified = item.MaxAgeSpecified;
                Deadband = item.Deadband;
                DeadbandSpecified = item.DeadbandSpecified;
                Active = item.Active;
                ActiveSpecified = item.ActiveSpecified;
                SamplingRate = item.SamplingRate;
                SamplingRateSpecified = item.SamplingRateSpecified;
            }
        }
        #endregion

        #region Conversion methods

        /// <summary>
        /// Converts to Item field by field. Handles and Type are copied by reference.
        /// </summary>
        public Item CloneToItem()
        {
            Item item = new Item();
            item.ClientHandle = ClientHandle;
            item.ItemPath = ItemPath;
            item.Name = Name;
            item.ServerHandle = ServerHandle;
            item.Active = Active;
            item.ActiveSpecified = ActiveSpecified;
            item.Deadband = Deadband;
            item.DeadbandSpecified = DeadbandSpecified;
            item.MaxAge = MaxAge;
            item.MaxAgeSpecified = MaxAgeSpecified;
            item.ReqType = ReqType;
            item.SamplingRate = SamplingRate;
            item.SamplingRateSpecified = SamplingRateSpecified;
            return item;
        }


        #endregion // Conversion methods

        #region Static methods

        /// <summary>
        /// Throws NullReferenceException if item is null.
        /// </summary>
        public static WcfItem CloneToWcfItem(Item item)
        {
            WcfItem wcfItem = new WcfItem();
            wcfItem.ClientHandle = item.ClientHandle;
            wcfItem.ItemPath = item.ItemPath;
            wcfItem.Name = item.Name;
            wcfItem.ServerHandle = item.ServerHandle;
            wcfItem.Active = item.Active;
            wcfItem.ActiveSpecified = item.ActiveSpecified;
            wcfItem.Deadband = item.Deadband;
            wcfItem.DeadbandSpecified = item.DeadbandSpecified;
            wcfItem.MaxAge = item.MaxAge;
            wcfItem.MaxAgeSpecified = item.MaxAgeSpecified;
            wcfItem.ReqType = item.ReqType;
            wcfItem.SamplingRate = item.SamplingRate;
            wcfItem.SamplingRateSpecified = item.SamplingRateSpecified;
            return wcfItem;

        }

        #endregion
    }

    /// <summary>
    /// Collection class containing items
    /// </summary>
    [CollectionDataContract()]
    public class WcfItemCollection :
        KeyedCollection<string, WcfItem>
    {
        /// <summary>
        /// Collection indexer on key (name).
        /// </summary>
        /// <param name="item">Key</param>
        /// <returns></returns>
        protected override string GetKeyForItem(WcfItem item)
        {
            return item.Name;
        }

        /// <summary>
        /// Returns a string representation of the ItemIndentifier collection as a comma separated listed.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // string.Join calls ToString on each item. WcfItem does not override ToString, so the
            // result is a list of type names, not item names.
            return string.Join(", ", this);
        }

        /// <summary>
        /// Add one or more item to the collection
        /// </summary>
        /// <param name="items">Comma separated list of itemnames</param>
        public void AddItems(params string[] items)
        {
            foreach (string name in items)
            {
                this.Add(new WcfItem(name));
            }

        }

        /// <summary>
        /// Get the index of the item with a given name.
        /// </summary>
        /// <param name="name">Item name</param>
        /// <returns>Index of item or -1 if no such item exists</returns>
        public int IndexOf(string name)
        {
            // Linear search with ordinal string comparison. It returns the first match, or -1 if
            // there is none.
            for (int k = 0; k < this.Count; k++)
            {
                if (this[k].Name == name) return k;
            }
            return -1;
        }
        /// <summary>
        /// Converts this ItemCollection to an array of ItemIdentifer.
        /// </summary>
        /// <returns></returns>
        public new WcfItem[] ToArray()
        {
            // Copies the items into a new array, so later changes to the collection do not affect
            // the array.
            return new List<WcfItem>(this).ToArray();
        }

        /// <summary>
        /// Clone this WcfItemCollectiont to an ItemCollection.
        /// </summary>
        /// <returns></returns>
        public ItemCollection CloneToItemCollection()
        {
            ItemCollection itemCollection = new ItemCollection();
            Item item;

            foreach (WcfItem wcfItem in this)
            {
                item = wcfItem.CloneToItem();
                itemCollection.Add(item);
            }

            return itemCollection;
        }
        /// <summary>
        /// Clone an ItemCollection to a WcfItemCollection.
        /// </summary>
        /// <returns></returns>
        public static WcfItemCollection CloneWcfItemCollection(ItemCollection itemCollection)
        {
            WcfItemCollection wcfItemCollection = new WcfItemCollection();
            WcfItem wcfItem;

            foreach (Item item in itemCollection)
            {
                wcfItem = WcfItem.CloneToWcfItem(item);
                wcfItemCollection.Add(wcfItem);
            }

            return wcfItemCollection;
        }

    }

    /// <summary>
    /// Collection class containing WcfItemResults.
    /// </summary>
    [CollectionDataContract()]
    public class WcfItemResultCollection :
        KeyedCollection<string, WcfItemResult>
    {
        /// <summary>
        /// Clone an ItemResultCollection to a WcfItemResultCollection.
        /// </summary>
        /// <returns></returns>
        public static WcfItemResultCollection CloneWcfItemCollection(ItemResultCollection itemResultCollection)
        {
            WcfItemResultCollection wcfItemResultCollection = new WcfItemResultCollection();
            WcfItemResult wcfItemResult;

            foreach (ItemResult itemResult in itemResultCollection)
            {
                wcfItemResult = WcfItemResult.CloneToWcfItemResult(itemResult);
                wcfItemResultCollection.Add(wcfItemResult);
            }

            return wcfItemResultCollection;
        }

        /// <summary>
        /// Clone an array of ItemResults to an array of WcfItemResults.
        /// </summary>
        /// <param name="itemsResult"></param>
        /// <returns></returns>
        public static WcfItemResult[] CloneToWcfItemResultArray(ItemResult[] itemsResult)
        {
            List<WcfItemResult> wcfItemResultList = new List<WcfItemResult>();
            List<ItemResult> itemResultList = new List<ItemResult>(itemsResult);
            WcfItemResult wcfItemResult;

            foreach (ItemResult itemResult in itemResultList)
            {
                if (itemResult != null)
                {
                    wcfItemResult = WcfItemResult.CloneToWcfItemResult(itemResult);
                    wcfItemResultList.Add(wcfItemResult);
                }
                else
                {
                    wcfItemResultList.Add(null);
                }
            }

            return wcfItemResultList.ToArray();
        }

        /// <summary>
        /// Collection indexer on key (name).
        /// </summary>
        /// <param name="item">Item</param>
        /// <returns>Item name used as key</returns>
        protected override string GetKeyForItem(WcfItemResult item)
        {
            return item.Name;
        }

        /// <summary>
        /// Conversion method (for debug/tracing).
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (WcfItemResult result in this)
            {
                builder.Append(result.Name);
                builder.AppendLine();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Converts this ItemCollection to an array of ItemIdentifer.
        /// </summary>
        /// <returns></returns>
        public new WcfItem[] ToArray()
        {
            return new List<WcfItem>(this).ToArray();
        }
        /// <summary>
        /// Clone this WcfItemResultCollection to an ItemResultCollection.
        /// </summary>
        /// <returns></returns>
        public ItemResultCollection CloneToItemResult()
        {
            ItemResultCollection itemResultCollection = new ItemResultCollection();
            ItemResult itemResult;

            foreach (WcfItemResult wcfItemResult in this)
            {
                itemResult = wcfItemResult.CloneToItemResult();
                itemResultCollection.Add(itemResult);
            }

            return itemResultCollection;
        }

        /// <summary>
        /// Clone an array of WcfItemResults to an array of ItemResults.
        /// </summary>
        /// <returns></returns>
        public static ItemResult[] CloneToItemResultArray(WcfItemResult[] wcfItemArray)
        {
            List<WcfItemResult> wcfItemResultList = new List<WcfItemResult>(wcfItemArray);
            List<ItemResult> itemResultList = new List<ItemResult>();
            ItemResult itemResult;

            foreach (WcfItemResult wcfItemResult in wcfItemResultList)
            {
                itemResult = null;
                if (wcfItemResult != null)
                {
                    itemResult = wcfItemResult.CloneToItemResult();

                }
                itemResultList.Add(itemResult);
            }

            return itemResultList.ToArray();
        }
    }

    /// <summary>
    /// Class representing the result of an operation performed on an item
    /// </summary>
    [DataContract()]
    public class WcfItemResult : WcfItem, System.ComponentModel.INotifyPropertyChanged
    {
        #region Class variables

        private object _result;

        private uint m_StatusCode;
        private string m_DiagnosticInfo;
        #endregion

        #region Event Handling

        /// <summary>
        /// Result has no DataMember attribute, so it is not part of the data contract.
        /// </summary>
        public object Result
        {
            get { return _result; }
            set
            {
                _result = value;
                OnPropertyChanged("Result");
            }
        }

        /// <summary>
        /// This event is fired when a child property changes its value.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method for raising PropertyChanged events.
        /// </summary>
        /// <param name="propertyName">Property name</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first is not needed here because the delegate field is read only
            // once for the call.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
           }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Default ctor
        /// </summary>
        public WcfItemResult() { }

        /// <summary>
        /// Item identifier ctor
        /// </summary>
        /// <param name="item">Item ID</param>
        public WcfItemResult(WcfItemIdentifier item)
            : base(item)
        {
        }

        public WcfItemResult(WcfItemIdentifier item, uint statusCode)
            : base(item)
        {
            StatusCode = statusCode;
        }

        public WcfItemResult(WcfItem item)
            : base(item)
        {
        }

        public WcfItemResult(WcfItem item, uint statusCode)
            : base(item)
        {
            StatusCode = statusCode;
        }


        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="item">Item to copy</param>
        public WcfItemResult(WcfItemResult item)
            : base((WcfItem)item)
        {
            if (item != null)
            {
                m_StatusCode = item.StatusCode;
                DiagnosticInfo = item.DiagnosticInfo;
            }
        }
        #endregion // Constructors

        #region MS Serialization.DataMemeber properties

        /// <summary>
        /// DiagnosticInfo property
        /// </summary>
        [DataMember]
        public string DiagnosticInfo
        {
            get { return m_DiagnosticInfo; }
            set { m_DiagnosticInfo = value; }
        }

        /// <summary>
        /// StatusCode property
        /// </summary>
        [DataMember]
        public uint StatusCode
        {
            get { return m_StatusCode; }
            set { m_StatusCode = value; }
        }
        #endregion

        #region Conversion methods
        /// <summary>
        /// Clone this WcfItemResult into an ItemResult.
        /// </summary>
        /// <returns></returns>
        public ItemResult CloneToItemResult()
        {
            return new ItemResult
            {
                Active = Active,
                ActiveSpecified = ActiveSpecified,
                ClientHandle = ClientHandle,
                ServerHandle = ServerHandle,
                Deadband = Deadband,
                DeadbandSpecified = DeadbandSpecified,
                ItemPath = ItemPath,
                MaxAge = MaxAge,
                MaxAgeSpecified = MaxAgeSpecified,
                Name = Name,
                ReqType = ReqType,
                SamplingRate = SamplingRate,
                SamplingRateSpecified = SamplingRateSpecified,
                DiagnosticInfo = DiagnosticInfo,
                Result = Result,
                StatusCode = new StatusCode((int)StatusCode)
            }; 

        }

        /// <summary>
        /// Clone an ItemResult into a WcfItemResult
        /// </summary>
        /// <param name="itemResult"></param>
        /// <returns>WcfItemResult</returns>
        public static WcfItemResult CloneToWcfItemResult(ItemResult itemResult)
        {
            WcfItemResult wcfItemResult = new WcfItemResult();
            wcfItemResult.ClientHandle = itemResult.ClientHandle;
            wcfItemResult.ItemPath = itemResult.ItemPath;
            wcfItemResult.Name = itemResult.Name;
            wcfItemResult.ServerHandle = itemResult.ServerHandle;
            wcfItemResult.Active = itemResult.Active;
            wcfItemResult.ActiveSpecified = itemResult.ActiveSpecified;
            wcfItemResult.Deadband = itemResult.Deadband;
            wcfItemResult.DeadbandSpecified = itemResult.DeadbandSpecified;
            wcfItemResult.MaxAge = itemResult.MaxAge;
            wcfItemResult.MaxAgeSpecified = itemResult.MaxAgeSpecified;
            wcfItemResult.ReqType = itemResult.ReqType;
            wcfItemResult.SamplingRate = itemResult.SamplingRate;
            wcfItemResult.SamplingRateSpecified = itemResult.SamplingRateSpecified;
            wcfItemResult.DiagnosticInfo = itemResult.DiagnosticInfo;
            wcfItemResult.StatusCode = (uint)itemResult.StatusCode.Code;
            wcfItemResult.Result = itemResult.Result;
            return wcfItemResult;
        }

        #endregion
    }

    #endregion
}
