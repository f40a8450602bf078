/*
 * Reads and writes HART device items through a channel, using a HartConfiguration loaded from
 * ConfigurationPath that maps each item name to the HART command that reads or writes it. One of
 * the Initialize overloads must run before Read or Write: it registers this object with the
 * channel and builds the configuration, and until then every read or write returns StatusCode.Bad.
 * Read and Write look up each item's command, group the item names per command, run each command
 * once with its group, and copy that command's status onto every item in the group. The call
 * returns the status of the last command that failed. SetCommunicationStatus delays failure
 * reports, and Dispose releases both configurations and any disposable values in the index item
 * cache.
 */
namespace SOLRELIO.HART
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Configuration;
    using Data;
    using SOLRELIO.Core;
    using Network;
    using Util;

    /// <summary>
    /// The class is not partial, so _Channel, _CommunicationStatus, Identity and
    /// ConnectionProperties used below come from DataSource.
    /// </summary>
    public class HartDataSource : DataSource, IHartDataSource
    {
        // INTERNAL FIELDS
        protected HartConfiguration _Configuration;

        /// <summary>
        /// Set by LoadModbusConfiguration from the device definition's first serial Modbus data
        /// source. It stays null when there is none, and Dispose releases it.
        /// </summary>
        public Configuration _ModbusConfiguration;

        // PUBLIC FIELDS
        public HartMasterType MasterType
        {
            get { return _MasterType; }
            set { _MasterType = value; }
        }

        // PRIVATE FIELDS
        private HartMasterType _MasterType;

        /// <summary>
        /// Counts failures since the last status of 0. SetCommunicationStatus uses it to hold back
        /// the first few failures.
        /// </summary>
        private int _FailCount = 0;

        /// <summary>
        /// Keyed by item name. Values that implement IDisposable are disposed and the cache is
        /// emptied in Dispose.
        /// </summary>
        private Dictionary<string, object> _IndexItemValueCache = new Dictionary<string, object>();

        // PROPERTIES
        private int _AlarmIndexCode;

        /// <summary>
        /// Both Initialize overloads set this to 10.
        /// </summary>
        public int AlarmIndexCode
        {
            get { return _AlarmIndexCode; }
            set { _AlarmIndexCode = value; }
        }

        private string _ConfigurationPath;
        public string ConfigurationPath
        {
            get { return _ConfigurationPath; }
            set { _ConfigurationPath = value; }
        }

        /// <summary>
        /// Returns -1 when there is no Identity or it has no address entry.
        /// </summary>
        public int Address
        {
            // The stored address text is converted with Convert.ToInt16, so "7" gives 7, and text
            // that is not a number or lies outside the Int16 range throws.
            get
            {
                string address;
                if (Identity != null && Identity.TryGetValue(ConnectionParams.ADDRESS, out address))
                {
                    return Convert.ToInt16(address);
                }
                return -1;
            }

            set
            {
                // Without an Identity the new address is dropped silently.
                if (Identity != null)
                    Identity.Address = value;
            }
        }

        public void SetIndexItemValue(string name, object value)
        {
            // Indexer assignment replaces any earlier value for the same name instead of throwing
            // on a duplicate.
            _IndexItemValueCache[name] = value;
        }

        public object GetIndexItemValue(string name)
        {
            // An unknown name yields a boxed int 0, so a caller cannot tell a missing entry from a
            // stored 0.
            return _IndexItemValueCache.ContainsKey(name) ? _IndexItemValueCache[name] : 0;
        }

        // CONSTRUCTORS
        public HartDataSource()
        {
        }

        public HartDataSource(IDPIApplication solrelioApplication)
            : base(solrelioApplication)
        {
            // This constructor sets neither Identity nor the master type. The master type keeps
            // its enum default until an Initialize overload sets it.
            _CommunicationStatus = 0;
        }

        public HartDataSource(NamedProperties connectionProperties, IDPIApplication solrelioApplication)
            : base(connectionProperties, solrelioApplication)
        {
            // Null or empty connection properties are rejected before anything is stored.
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");

            _CommunicationStatus = 0;
            ConnectionProperties = connectionProperties;
            // Starts as SecondaryMaster. Initialize(IChannel) always switches to PrimaryMaster,
            // and Initialize() switches only when the channel says MASTER_TYPE 1.
            _MasterType = HartMasterType.SecondaryMaster;

            Identity = new HartDeviceIdentity(connectionProperties);
        }

        // API METHODS

        public void Initialize(IChannel channel)
        {
            // Uses a channel the caller supplies instead of asking ChannelFactory. Unlike the
            // parameterless overload, it always forces PrimaryMaster and always replaces Identity,
            // and it loads neither the FDA nor the Modbus configuration.
            try
            {
                _CommunicationStatus = 0;
                AlarmIndexCode = 10;
                _Channel = channel;
                // The channel is requested before the configuration is built. If that request
                // throws, the catch below skips every later step.
                _Channel.RequestChannel(this);

                _Configuration = new HartConfiguration(ConfigurationPath);
                // The back reference is set before Initialize runs, so it is already in place
                // during that call.
                _Configuration.DataSource = this;
                _Configuration.Initialize();

                _MasterType = HartMasterType.PrimaryMaster;
                Identity = new HartDeviceIdentity(ConnectionProperties);

                Identity.DeviceType = "PhysicalDevice";

            }
            catch (Exception exception)
            {
                // Failures are only logged, not rethrown. A failed load leaves _Configuration null
                // on a fresh object, and Read and Write then return Bad.
                Log.Error("Could not load configuration files ", exception);
            }
        }

        /// <summary>
        /// Managed resources are released only when disposing is true, while base.Dispose always
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_Configuration != null)
                {
                    _Configuration.Dispose();
                    // The field is nulled after disposing, so a second Dispose call skips it.
                    _Configuration = null;
                }

                if (_ModbusConfiguration != null)
                {
                    _ModbusConfiguration.Dispose();
                    _ModbusConfiguration = null;
                }

                if (_IndexItemValueCache != null)
                {
                    // Only cached values that implement IDisposable are disposed. Other values are
                    // just dropped when the cache is cleared.
                    foreach (KeyValuePair<string, object> indexItemValue in _IndexItemValueCache)
                    {
                        IDisposable instance = indexItemValue.Value as IDisposable;
                        if (instance != null)
                        {
                            instance.Dispose();
                        }
                        instance = null;
                    }
                    _IndexItemValueCache.Clear();
                }
            }

            base.Dispose(disposing);
        }

        public void Initialize()
        {
            try
            {
                // Filled by GetChannel but never inspected. A channel failure shows up only as an
                // exception or a null channel.
                DiagnosticInfo diagnosticInfo = null;
                _CommunicationStatus = 0;
                AlarmIndexCode = 10;
                // The channel is built from this data source's own ConnectionProperties. If it is
                // null, the next call throws and the catch skips every later step.
                _Channel = ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, SOLRELIOApplication, out diagnosticInfo);
                _Channel.RequestChannel(this);

                _Configuration = new HartConfiguration(ConfigurationPath);
                _Configuration.DataSource = this;
                _Configuration.Initialize();

                // A MASTER_TYPE of "1" converts to 1 and selects PrimaryMaster. Any other number
                // keeps the current type, and text that is not a number throws, which skips
                // identity setup and both configuration loads.
                if (_Channel.ConnectionProperties.ContainsKey("MASTER_TYPE"))
                {
                    int masterType = Convert.ToInt32(_Channel.ConnectionProperties["MASTER_TYPE"]);
                    if (masterType == 1)
                    {
                        _MasterType = HartMasterType.PrimaryMaster;
                    }
                }

                // An identity already given (the one a device finder found) is kept.
                if (Identity == null)
                    Identity = new HartDeviceIdentity(ConnectionProperties);

                // DeviceType is set even on an identity that was already there, replacing whatever
                // value it had.
                Identity.DeviceType = "PhysicalDevice";

                // Both loads run only when every earlier step succeeded. LoadModbusConfiguration
                // logs its own failures and does not rethrow them.
                LoadFDAConfiguration();
                LoadModbusConfiguration();
            }
            catch (Exception exception)
            {
                Log.Error("Could not load configuration files ", exception);
            }
        }

        /// <summary>
        /// A status of 0 takes effect at once and resets the failure count. A failure takes effect
        /// only once _FailCount is already 4 or more, and the count grows after each failure.
        /// </summary>
        public override void SetCommunicationStatus(int status)
        {
            if (status == 0)
            {
                _CommunicationStatus = status;
                _FailCount = 0;
            }

            if (status != 0)
            {
                // Trace from a count of 0: failures one to four leave the old status in place and
                // raise the count to 4. The fifth failure sees 4 and is applied.
                if (_FailCount >= 4)
                {
                    _CommunicationStatus = status;
                }
                _FailCount++;
            }
        }

        // INTERNAL METHODS
        private void LoadModbusConfiguration()
        {
            // Picks the data source children named as serial Modbus RTU or ASCII. If both exist,
            // the first in Children order wins.
            try
            {
                string modbusConfigName = null;
                var items = from item in DeviceDefinition.DataSources.Children
                            where item.Name == "solrelio.modbus.serial.rtu" || 
                                  item.Name == "solrelio.modbus.serial.ascii"
                            select new { item.Name };
                // First throws when no child matches. The catch then logs it and
                // _ModbusConfiguration stays null.
                modbusConfigName = items.First().Name;

                if (modbusConfigName != null)
                {
                    _ModbusConfiguration = new Configuration();
                    DataSourceDefinition _dataSourceDefinition = DeviceDefinition.GetDataSource(modbusConfigName);
                    // _ModbusConfiguration is assigned before Load, so a Load that throws leaves a
                    // created but unloaded Configuration in the field.
                    _ModbusConfiguration.Load(_dataSourceDefinition.ConfigurationPath);
                }
            }
            catch (Exception exception)
            {
                Log.Error("Exception Captured", exception);
            }
        }

        // OVERRIDES
        public override void SetConnectionParameters(NamedProperties properties)
        {
            // compare always assumes ADDRESS for the address
            if (properties.ContainsKey("ADDRESS") && ConnectionProperties.ContainsKey("ADDRESS") &&
                properties["ADDRESS"] != ConnectionProperties["ADDRESS"])
            {
                // A key is handled only when both the new and current properties contain it and
                // the values differ. For ADDRESS, the new text such as "5" is also converted to 5
                // and written to Identity through the Address setter.
                Address = Convert.ToInt32(properties["ADDRESS"]);
                // Identity entries are overwritten only if Identity already holds the key. Missing
                // keys are not added here.
                if (Identity.ContainsKey("ADDRESS") && Identity["ADDRESS"] != properties["ADDRESS"])
                {
                    Identity["ADDRESS"] = properties["ADDRESS"];
                }
            }

            // BAUDRATE, PARITY and STOP_BITS follow the same rule as ADDRESS but change only the
            // Identity entry, without any typed property.
            if (properties.ContainsKey("BAUDRATE") && ConnectionProperties.ContainsKey("BAUDRATE") &&
                properties["BAUDRATE"] != ConnectionProperties["BAUDRATE"])
            {
                if (Identity.ContainsKey("BAUDRATE") && Identity["BAUDRATE"] != properties["BAUDRATE"])
                {
                    Identity["BAUDRATE"] = properties["BAUDRATE"];
                }
            }

            if (properties.ContainsKey("PARITY") && ConnectionProperties.ContainsKey("PARITY") &&
                properties["PARITY"] != ConnectionProperties["PARITY"])
            {
                if (Identity.ContainsKey("PARITY") && Identity["PARITY"] != properties["PARITY"])
                {
                    Identity["PARITY"] = properties["PARITY"];
                }
            }

            if (properties.ContainsKey("STOP_BITS") && ConnectionProperties.ContainsKey("STOP_BITS") &&
                properties["STOP_BITS"] != ConnectionProperties["STOP_BITS"])
            {
                if (Identity.ContainsKey("STOP_BITS") && Identity["STOP_BITS"] != properties["STOP_BITS"])
                {
                    Identity["STOP_BITS"] = properties["STOP_BITS"];
                }
            }

            // The base class receives the whole property set after Identity has been updated.
            base.SetConnectionParameters(properties);
        }

        // Read using itemIdentifiers
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {
            // The array overload: values and diagnosticInfos are arrays aligned with the positions
            // in itemsToRead. diagnosticInfos is allocated but never filled.
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            int itemsReadCount = 0;
            StatusCode status = StatusCode.Good;

            // Initialize the return structures
            values = new ItemValueResult[itemsToRead.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];

            try
            {
                // Purpose: we need to find out the hart commands we need to execute. So group the items by commands and then call read on command.

                // Initialize values results collection
                foreach (Item item in itemsToRead)
                {
                    ItemValueResult result = new ItemValueResult(new ItemIdentifier(item.Name));
                    // Every slot starts as BadNoWriteMask. An item with no read command, or whose
                    // command is not found, keeps this result.
                    result.StatusCode = StatusCode.BadNoWriteMask;
                    int itemIndex = itemsToRead.IndexOf(item);
                    if (itemIndex < itemsToRead.Count)
                        values[itemIndex] = result;
                }

                // Maps each read command name to the distinct item names it serves. A name
                // requested twice is listed once, and its value is written to the position IndexOf
                // finds for that name.
                Dictionary<string, List<string>> commandToItemDictionary = new Dictionary<string, List<string>>();
                foreach (Item item in itemsToRead)
                {
                    if (_Configuration == null)
                    {
                        // Returning here leaves the prefilled BadNoWriteMask results in values.
                        return StatusCode.Bad;
                    }
                    HartParamInfo param = _Configuration.GetReadCommandNameForItem(item.Name);
                    // Items without a read command are logged and skipped, so they do not abort
                    // the whole read.
                    if (param == null || string.IsNullOrEmpty(param.CommandName))
                    {
                        Log.Error("Item not available " + item.Name);
                        continue;
                    }
                    if (commandToItemDictionary.ContainsKey(param.CommandName))
                    {
                        if (!commandToItemDictionary[param.CommandName].Contains(item.Name))
                        {
                            commandToItemDictionary[param.CommandName].Add(item.Name);
                        }
                    }
                    else
                    {
                        List<string> lstItemObject = new List<string>();
                        lstItemObject.Add(item.Name);
                        commandToItemDictionary.Add(param.CommandName, lstItemObject);
                    }
                }

                // IMPORTANT: Read the variables by commands!
                foreach (string commandName in commandToItemDictionary.Keys)
                {
                    if (_Configuration == null)
                    {
                        return StatusCode.Bad;
                    }
                    // A command name the configuration does not know is skipped, and its items
                    // keep the prefilled status.
                    HartCommand command = _Configuration.GetCommandByName(commandName);
                    if (command != null)
                    {
                        // Create the item collection for the command, which is going to be processed.
                        ItemCollection itemReadCollection = new ItemCollection();
                        foreach (string itemName in commandToItemDictionary[commandName])
                        {
                            Item _itemObj = new Item();
                            _itemObj.Name = itemName;
                            itemReadCollection.Add(_itemObj);
                        }

                        // Read Operation        
                        ItemValueResultCollection tmpValues;
                        DiagnosticInfoCollection tmpDiagnostics = null;
                        // Each command runs once for all of its items. tmpDiagnostics is not
                        // copied out.
                        StatusCode tmpStatus = command.Read(context, itemReadCollection, out tmpValues, out tmpDiagnostics);

                        // Copy the the results into the collection
                        if (StatusCode.IsError((StatusCode)tmpStatus.Code))
                        {
                            status = tmpStatus;
                        }
                        foreach (Item item in itemReadCollection)
                        {
                            // Maps a command result back to the caller's position by item name.
                            int idx = itemsToRead.IndexOf(item.Name);
                            if (idx < values.Length)
                            {
                                itemsReadCount++;
                                // Deal with NULL returns
                                if (tmpValues != null && tmpValues.Contains(item.Name) && tmpValues[item.Name] != null)
                                {
                                    // The command's result object replaces the prefilled one. If
                                    // the command returned nothing for the name, the prefilled
                                    // object stays and only its status changes below.
                                    values[idx] = tmpValues[item.Name];
                                }
                                // The command's overall status overrides any per-item status,
                                // because HART errors are tracked per data source rather than per
                                // item.
                                values[idx].StatusCode = tmpStatus;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the inner exception is logged, so its text can be empty. Slots filled
                // before the exception keep their results while the call returns ErrorUnknown.
                Log.Error("Hart DataSOurce Read Error" + ex.InnerException);
                status = StatusCode.ErrorUnknown;
            }



            return status;
        }

        // Read using itemIdentifiers
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values,
            out DiagnosticInfoCollection diagnosticInfo)
        {
            // The collection overload works like the array one, but results are looked up by item
            // name. The command's value is copied into the existing result object instead of
            // replacing it.
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode status = StatusCode.Good;
            diagnosticInfo = new DiagnosticInfoCollection();

            // Initialize the return structures
            values = new ItemValueResultCollection();

            try
            {
                // Initialize values results collection
                foreach (Item item in itemsToRead)
                {
                    ItemValueResult result = new ItemValueResult(new ItemIdentifier(item.Name));
                    // Unlike the array overload, results are not prefilled with a failure status.
                    // Items that are skipped keep whatever status a new ItemValueResult has.
                    values.Add(result);
                }

                Dictionary<string, List<string>> commandToItemDictionary = new Dictionary<string, List<string>>();
                //Build the Dictionary that has command as key and the associated item names as the value
                foreach (Item item in itemsToRead)
                {
                    if (_Configuration == null)
                    {
                        // Returning here leaves values holding the initial results and
                        // diagnosticInfo empty.
                        return StatusCode.Bad;
                    }
                    HartParamInfo param = _Configuration.GetReadCommandNameForItem(item.Name);
                    if (param == null || string.IsNullOrEmpty(param.CommandName))
                    {
                        Log.Error("Item not available " + item.Name);
                        continue;
                    }
                    if (commandToItemDictionary.ContainsKey(param.CommandName))
                    {
                        if (!commandToItemDictionary[param.CommandName].Contains(item.Name))
                        {
                            commandToItemDictionary[param.CommandName].Add(item.Name);
                        }
                    }
                    else
                    {
                        List<string> lstItemObject = new List<string>();
                        lstItemObject.Add(item.Name);
                        commandToItemDictionary.Add(param.CommandName, lstItemObject);
                    }
                }

                //Iterate through the dictionary
                foreach (string commandName in commandToItemDictionary.Keys)
                {
                    if (_Configuration == null)
                    {
                        return StatusCode.Bad;
                    }
                    //get the command object
                    HartCommand command = _Configuration.GetCommandByName(commandName);
                    if (command != null)
                    {
                        // Create the item collection for the command, which is going to be processed.
                        ItemCollection itemReadCollection = new ItemCollection();
                        foreach (string itemName in commandToItemDictionary[commandName])
                        {
                            Item _itemObj = new Item();
                            _itemObj.Name = itemName;
                            itemReadCollection.Add(_itemObj);
                        }

                        // Call Command.Read here
                        ItemValueResultCollection tmpValues;
                        // diagnosticInfo is passed straight through, so each command replaces it.
                        // The caller receives only the last command's diagnostics.
                        StatusCode commandReadStatus = command.Read(context, itemReadCollection, out tmpValues, out diagnosticInfo);

                        // Copy the the results into the collection
                        if (StatusCode.IsError(commandReadStatus))
                        {
                            status = commandReadStatus;
                        }
                        foreach (Item item in itemReadCollection)
                        {
                            ItemValueResult resultSingle = values[item.Name];
                            // Deal with NULL returns
                            if (tmpValues != null && tmpValues.Contains(item.Name) && tmpValues[item.Name] != null)
                            {
                                // Only Value is copied. The result object and its identifier stay
                                // those created above.
                                resultSingle.Value = tmpValues[item.Name].Value;
                            }
                            // Every item of the command gets the command's status, even when no
                            // value came back for it.
                            resultSingle.StatusCode = commandReadStatus;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception turns the whole call into ErrorUnknown. Values copied before the
                // exception stay in the collection.
                Log.Error("HartDataSource Read Exception " + ex.Message);
                status = StatusCode.ErrorUnknown;
            }

            return status;
        }

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results,
            out DiagnosticInfoCollection diagnosticInfo)
        {
            // The collection overload: results are keyed by item name and prefilled with
            // BadNoLock. diagnosticInfo is always returned as null.
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode status = StatusCode.Good;
            diagnosticInfo = null;

            // Initialize the return structures
            results = new ItemResultCollection();
            // Check all the Items
            Dictionary<string, List<string>> commandToItemDictionary = new Dictionary<string, List<string>>();

            // Initialize results collection
            foreach (ItemValue item in itemsToWrite)
            {
                ItemResult result = new ItemResult();
                result.Name = item.Name;
                // An item whose command is not found keeps BadNoLock, which tells it apart from
                // items a command actually ran for.
                result.StatusCode = StatusCode.BadNoLock;
                results.Add(result);
            }

            try
            {


                foreach (ItemValue item in itemsToWrite)
                {
                    if (_Configuration == null)
                    {
                        return StatusCode.Bad;
                    }
                    HartParamInfo param = _Configuration.GetWriteCommandNameForItem(item.Name);
                    // A single item with no write command aborts the whole call with Bad before
                    // any command runs, so nothing is written. A param with a null CommandName
                    // makes the dictionary lookup throw instead, which ends as ErrorUnknown.
                    if (param == null)
                    {
                        return StatusCode.Bad;
                    }
                    if (commandToItemDictionary.ContainsKey(param.CommandName))
                    {
                        if (!commandToItemDictionary[param.CommandName].Contains(item.Name))
                        {
                            commandToItemDictionary[param.CommandName].Add(item.Name);
                        }
                    }
                    else
                    {
                        List<string> lstItemObject = new List<string>();
                        lstItemObject.Add(item.Name);
                        commandToItemDictionary.Add(param.CommandName, lstItemObject);
                    }
                }
                // IMPORTANT: Write the variables by commands!
                foreach (string commandName in commandToItemDictionary.Keys)
                {
                    if (_Configuration == null)
                    {
                        return StatusCode.Bad;
                    }
                    HartCommand command = _Configuration.GetCommandByName(commandName);
                    if (command != null)
                    {
                        // Create the item collection for the command, which is going to be processed.
                        ItemValueCollection itemWriteCollection = new ItemValueCollection();
                        foreach (string itemName in commandToItemDictionary[commandName])
                        {
                            // The original ItemValue is passed on, so the command receives the
                            // value the caller supplied.
                            itemWriteCollection.Add(itemsToWrite[itemName]);
                        }

                        ItemResultCollection tmpResults = null;
                        DiagnosticInfoCollection tmpDiagnostics = null;
                        // tmpResults is not used. Only the command's overall status is copied to
                        // each item.
                        StatusCode tmpStatus = command.Write(context, itemWriteCollection, out tmpResults, out tmpDiagnostics);

                        //Copy the results into the collection
                        //Note that for hart, since errors are counted at the data source level instead of the
                        //item value level, it makes more sense to set all status codes to return value of this call.

                        foreach (ItemValue item in itemWriteCollection)
                        {
                            // Every item written by a command gets that command's status; an item
                            // the command added itself (the severity write adds AlarmIndexCode) has none.
                            ItemResult itemResult = results[item.Name];
                            if (itemResult != null)
                                itemResult.StatusCode = tmpStatus;
                        }

                        // As in Read, a later failing command's status replaces an earlier one's
                        // in the value returned.
                        if (StatusCode.IsError(tmpStatus))
                        {
                            status = tmpStatus;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends all remaining commands, and items not yet processed keep
                // BadNoLock.
                Log.Error("HartDataSOurce Write Error " + ex.Message);
                status = StatusCode.ErrorUnknown;
            }

            return status;
        }

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results,
            ref DiagnosticInfo[] diagnosticInfos)
        {
            // The array overload: results must be a non-null array created by the caller, and
            // positions at or beyond its length are skipped. diagnosticInfos is never touched.
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode status = StatusCode.Good;

            // Check all the Items
            Dictionary<string, List<string>> commandToItemDictionary = new Dictionary<string, List<string>>();

            // Initialize results collection
            foreach (ItemValue item in itemsToWrite)
            {
                int idx = itemsToWrite.IndexOf(item);
                // Positions come from IndexOf, so each result slot lines up with the caller's item
                // order.
                if (idx < results.Length)
                {
                    ItemResult result = new ItemResult();
                    result.Name = item.Name;
                    result.StatusCode = StatusCode.BadNoLock;
                    results[idx] = result;
                }
            }

            try
            {

                foreach (ItemValue item in itemsToWrite)
                {
                    if (_Configuration == null)
                    {
                        return StatusCode.Bad;
                    }
                    HartParamInfo param = _Configuration.GetWriteCommandNameForItem(item.Name);
                    if (param == null)
                    {
                        Log.Error("Write HartParamInfo is NULL for item " + item.Name);
                        // An item with no write command aborts with BadNoWriteMask, not the plain
                        // Bad the other overload returns, and no command runs.
                        return StatusCode.BadNoWriteMask;
                    }
                    if (commandToItemDictionary.ContainsKey(param.CommandName))
                    {
                        if (!commandToItemDictionary[param.CommandName].Contains(item.Name))
                        {
                            commandToItemDictionary[param.CommandName].Add(item.Name);
                        }
                    }
                    else
                    {
                        List<string> lstItemObject = new List<string>();
                        lstItemObject.Add(item.Name);
                        commandToItemDictionary.Add(param.CommandName, lstItemObject);
                    }
                }
                // IMPORTANT: Write the variables by commands!
                foreach (string commandName in commandToItemDictionary.Keys)
                {
                    if (_Configuration == null)
                    {
                        return StatusCode.Bad;
                    }
                    HartCommand command = _Configuration.GetCommandByName(commandName);
                    if (command != null)
                    {
                        // Create the item collection for the command, which is going to be processed.
                        ItemValueCollection itemWriteCollection = new ItemValueCollection();
                        foreach (string itemName in commandToItemDictionary[commandName])
                        {
                            // Looks up the caller's ItemValue by name, so the command gets the
                            // original value.
                            itemWriteCollection.Add(itemsToWrite[itemName]);
                        }

                        // Call Command.Write here
                        ItemResultCollection tmpResults = null;
                        DiagnosticInfoCollection tmpDiagnostics = null;
                        StatusCode commandWriteStatus = command.Write(context, itemWriteCollection, out tmpResults, out tmpDiagnostics);

                        // Copy the results into the collection
                        //Note that for hart, since errors are counted at the data source level instead of the
                        //item value level, it makes more sense to set all status codes to return value of this call.
                        foreach (ItemValue item in itemWriteCollection)
                        {
                            // The position is found through the caller's own entry. A missing
                            // entry gives -1, which the check below rejects.
                            ItemValue itemEntry = itemsToWrite[item.Name];
                            int idx = itemsToWrite.IndexOf(itemEntry);
                            if (idx != -1 && idx < results.Length)
                            {
                                ItemResult resultSingle = results[idx];
                                // Each item written by the command gets the command's status, as
                                // in the collection overload.
                                resultSingle.StatusCode = commandWriteStatus;
                            }
                        }
                        if (StatusCode.IsError(commandWriteStatus))
                        {
                            status = commandWriteStatus;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Slots not yet processed when an exception occurs keep BadNoLock, and the call
                // returns ErrorUnknown.
                Log.Error("Hart DataSource Write Error " + ex.Message);
                status = StatusCode.ErrorUnknown;
            }

            return status;

        }

        /// <summary>
        /// Builds the same command-to-items grouping as the inline loops in Read and Write, looking
        /// up read or write commands depending on cmdType. Unlike Write, an item with no command is
        /// logged and skipped instead of aborting. For example, A and B served by command X and C
        /// served by Y give {X: [A, B], Y: [C]}.
        /// </summary>
        public Dictionary<string, List<string>> GroupItemsByCommand(ItemCollection itemCollection, CommandType cmdType)
        {
            Dictionary<string, List<string>> commandToItemDictionary = new Dictionary<string, List<string>>();
            // A null collection yields an empty dictionary instead of an exception.
            if (itemCollection == null)
                return commandToItemDictionary;

            // find the commands to use
            foreach (Item item in itemCollection)
            {
                if (_Configuration == null)
                {
                    // Without a configuration the grouping built so far is returned, which is
                    // empty because this check runs on the first item.
                    return commandToItemDictionary;
                }
                HartParamInfo param;
                // Any cmdType other than Read selects the write command lookup.
                param = (cmdType.Equals(CommandType.Read)) ? _Configuration.GetReadCommandNameForItem(item.Name) : _Configuration.GetWriteCommandNameForItem(item.Name);
                if (param == null || string.IsNullOrEmpty(param.CommandName))
                {
                    Log.Error("Item not available " + item.Name);
                    continue;
                }
                if (commandToItemDictionary.ContainsKey(param.CommandName))
                {
                    if (!commandToItemDictionary[param.CommandName].Contains(item.Name))
                    {
                        commandToItemDictionary[param.CommandName].Add(item.Name);
                    }
                }
                else
                {
                    List<string> lstItemObject = new List<string>();
                    lstItemObject.Add(item.Name);
                    commandToItemDictionary.Add(param.CommandName, lstItemObject);
                }
            }
            return commandToItemDictionary;
        }
    }

}
