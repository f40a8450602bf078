namespace SOLRELIO.DortaTro
{
    using SOLRELIO.Common;
    using SOLRELIO.Data;
    using SOLRELIO.HART;
    using SOLRELIO.Util;
    using SOLRELIO.Network;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using Log = SOLRELIO.Log;
    using Opc;
    using Opc.Da;

    /// <summary>
    /// Client-side copy of one OPC item: Name is the DD name used for lookup, OPCName the server
    /// item name, and Value and ResultID are filled in by a read or write.
    /// </summary>
    public class OPCClientSideItem
    {
        #region Private Fields
        private string _Name;
        private string _OPCName;
        private string _ItemPath;
        private object _ClientHandle;
        private object _ServerHandle;
        /// <summary>
        /// Defaults are Good quality and S_OK, so an item not yet read reports success.
        /// </summary>
        private Opc.Da.Quality _Quality = Opc.Da.Quality.Good;
        private bool _QualitySpecified;
        private System.DateTime _Timestamp = System.DateTime.Now;
        private bool _TimestampSpecified;
        private object _Value;
        private ResultID _ResultID = ResultID.S_OK;
        #endregion

        #region Public Properties
        public string Name { get { return this._Name; } set { this._Name = value; } }
        public string OPCName { get { return this._OPCName; } set { this._OPCName = value; } }
        public string ItemPath { get { return this._ItemPath; } set { this._ItemPath = value; } }
        public object ClientHandle { get { return this._ClientHandle; } set { this._ClientHandle = value; } }
        public object ServerHandle { get { return this._ServerHandle; } set { this._ServerHandle = value; } }
        public Opc.Da.Quality Quality { get { return this._Quality; } set { this._Quality = value; } }
        public bool QualitySpecified { get { return this._QualitySpecified; } set { this._QualitySpecified = value; } }
        public System.DateTime Timestamp { get { return this._Timestamp; } set { this._Timestamp = value; } }
        public bool TimestampSpecified { get { return this._TimestampSpecified; } set { this._TimestampSpecified = value; } }
        public object Value { get { return this._Value; } set { this._Value = value; } }
        public ResultID ResultID { get { return this._ResultID; } set { this._ResultID = value; } }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the object with the default values.
		/// </summary>
		public OPCClientSideItem()
        {
        }


        /// <summary>
        /// Initializes the object with default values with the specified parameters.
		/// </summary>
		/// <remarks>
		/// This constructor is given the initial value of the Name parameter with the specified name.
        /// </remarks>
        /// <param name="name">Specify the name of the item.</param>
        public OPCClientSideItem(string name)
        {
            // Set specified item name
            this.Name = name;
        }

        /// <summary>
        /// Used when building groups, pairing the DD item name with its OPC variable name.
        /// </summary>
        public OPCClientSideItem(string name, string OpcName)
        {
            // Set specified item name and OPC name
            this.Name = name;
            this.OPCName = OpcName;
        }


        /// <summary>
        /// Initializes a new instance of the object with the specified parameters.
		/// </summary>
		/// <remarks>
		/// This constructor copies the values of the specified item.
        /// </remarks>
        /// <param name="itemID">Specify the item which needs to be copied to this object; all
        /// parameter values are taken from here.</param>
		public OPCClientSideItem(OPCClientSideItem itemID)
        {
            // Validate arguments
            if (itemID != null)
            {
                // Get parameters from itemID
                // Set specified item path
                this.ItemPath = itemID.ItemPath;

                // Set specified item name
                this.Name = itemID.Name;

                //Set client Handle object
                this.ClientHandle = itemID.ClientHandle;

                //Set Server Handle object
                this.ServerHandle = itemID.ServerHandle;

                //Set Quality
                this._Quality = itemID.Quality;

                //Set period Quality flag
                this._QualitySpecified = itemID.QualitySpecified;

                //Set Timestamp
                this._Timestamp = itemID.Timestamp;

                //Set period Timestamp flag
                this._TimestampSpecified = itemID.TimestampSpecified;

                // The value is copied by reference, so a mutable value object is shared with the
                // source item.
                this._Value = itemID.Value;

                // OPCName is not copied, so a copy cannot be used to address the server item until
                // it is set.
                this._ResultID = itemID._ResultID;
            }
        }
        #endregion
    }

    /// <summary>
    /// One OPC subscription and the items registered in it; a temporary instance may reuse the same
    /// subscription with a subset of items.
    /// </summary>
    public class OPCClientGroup
    {
        public List<OPCClientSideItem> ItemCollection;
        public Opc.Da.Subscription Group;
        public string Groupname;
    }

    /// <summary>
    /// Keyed by group name.
    /// </summary>
    public class OPCClientgroupCollection : Dictionary<string, OPCClientGroup>
    {

    }


}
