/*
 * Reads and writes named data items on one Modbus device through a channel from ChannelFactory,
 * and runs tasks created from configured type names. Initialize loads the configuration from
 * ConfigurationPath, creates the request frame builders and fills four name-keyed dictionaries
 * with the read commands, write commands and converters listed in the configuration sections. The
 * builders and dictionaries are filled only there, so Initialize must run before any read or
 * write. A top-level read maps each item to its read command, gathers the Modbus items those
 * commands need and reads them in runs of contiguous addresses. It then gives the raw results back
 * to each command to produce the item values, while a top-level write hands each item to the write
 * command its definition names.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.Util;
using InversionOfControl;
using SOLRELIO.Data;
#endregion

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// This class represents the ModbusDataSource class. All the 
    /// abstract methods are implemented here.
    /// The ModbusDataSource class uses Modbus communcation protocol to
    /// communcation with a modbus  device .                 
    /// </summary>
    public class ModbusDataSource : DataSource, IModbusDataSource
    {
        /// <summary>
        /// Device configuration, replaced with a fresh instance by Initialize, then used for item
        /// definitions, task definitions and the command and converter sections.
        /// </summary>
        protected IModbusDeviceConfiguration _Configuration;        
        /// <summary>
        /// Builds one read request frame for each contiguous group of items; assigned only in
        /// Initialize.
        /// </summary>
        protected IModbusReadRequestFrameBuilder _ReadFrameBuilder;
        /// <summary>
        /// Builds the write request frame for a single item value; assigned only in Initialize.
        /// </summary>
        protected IModbusWriteRequestFrameBuilder _WriteFrameBuilder;                

       

        #region Variables
        /// <summary>
        /// Turns a read request frame into the bytes sent on the channel.
        /// </summary>
        private IModbusMessageBuilder _ReadMessageBuilder = new ModbusReadRequestMessageBuilder();
        /// <summary>
        /// Turns a write request frame into the bytes sent on the channel.
        /// </summary>
        private IModbusMessageBuilder _WriteMessageBuilder = new ModbusWriteRequestMessageBuilder();
        /// <summary>
        /// Parses the reply bytes of both reads and writes into a frame, whose slave address and
        /// function code are then compared with the request's.
        /// </summary>
        private IModbusMessageParser _MessageParser = new ModbusResponseMessageParser();
        /// <summary>
        /// Read commands keyed by configured name; because RegisterReadCommand assigns through the
        /// indexer, a later registration under the same name replaces the earlier one.
        /// </summary>
        private Dictionary<string, IReadCommand> _ReadCommandDictionay = new Dictionary<string, IReadCommand>();
        /// <summary>
        /// Write commands keyed by configured name, reached through the WriteCommand name in each
        /// item's definition.
        /// </summary>
        private Dictionary<string, IWriteCommand> _WriteCommandDictionay = new Dictionary<string, IWriteCommand>();
        /// <summary>
        /// Host-to-device converters keyed by configured name, each initialised before it is
        /// stored.
        /// </summary>
        private Dictionary<string, IHostToDeviceConverter> _HostToDeviceConvertorDictionay = new Dictionary<string, IHostToDeviceConverter>();
        /// <summary>
        /// Device-to-host converters keyed by configured name, each initialised before it is
        /// stored.
        /// </summary>
        private Dictionary<string, IDeviceToHostConverter> _DeviceToHostConvertorDictionay = new Dictionary<string, IDeviceToHostConverter>();
        #endregion

        #region Properties
                        
        /// <summary>
        /// Gets/Sets the configuration paath
        /// </summary>
        public string ConfigurationPath
        {
            // Passed to the configuration's Load inside Initialize, so it has to be set before
            // Initialize is called.
            get;set;
        }

        /// <summary>
        /// Gets or Sets the Modbus Address
        /// </summary>
        public int Address
        {
            // The identity's address goes through Convert.ToInt32, so a numeric string or boxed
            // number both work, while a non-numeric string throws FormatException.
            get { return Convert.ToInt32(base.Identity.Address); }
            set {  base.Identity.Address =value; }
        } 
        #endregion

        #region Constructors


        /// <summary>
        /// Builds a data source for a known device: both arguments are checked for null, the
        /// identity is set, and the configuration is kept for use until Initialize replaces it.
        /// </summary>
        public ModbusDataSource(IModbusDeviceConfiguration modbusDeviceConfiguration, DeviceIdentity deviceIdentifier, IDPIApplication solrelioApplication)
            : this(solrelioApplication)
        {
            Guard.ArgumentNotNull(modbusDeviceConfiguration, "modbusDeviceConfiguration");
            Guard.ArgumentNotNull(deviceIdentifier, "deviceIdentifier");
            Log.Info("Data Source created for " + deviceIdentifier);
            base.Identity = deviceIdentifier;

            // An "as" cast, so an IModbusDeviceConfiguration that is not a
            // ModbusDeviceConfiguration leaves the field null until Initialize assigns a new one.
            _Configuration = modbusDeviceConfiguration as ModbusDeviceConfiguration;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="solrelioApplication">SOLRELIOApplication</param>
        public ModbusDataSource(IDPIApplication solrelioApplication)
            : base(solrelioApplication)
        {
         
        }
        #endregion

        #region IModbusDataSource Members
        /// <summary>
        /// Initializes various executive modules 
        /// </summary>
        public void Initialize()
        {
            // Initialize always starts from a new configuration, discarding any given to the
            // constructor, and fills it from ConfigurationPath further down.
            _Configuration = new ModbusDeviceConfiguration();

            DiagnosticInfo diagnosticInfo =null;

            // When no channel is returned, initialisation still goes on, and later reads and
            // writes fail with a bad status.
            _Channel = ChannelFactory.GetChannel(new OperationContext(),base.ConnectionProperties, base.SOLRELIOApplication,out diagnosticInfo);

            if (_Channel != null)
            {
                // Registers this data source with the channel before any query goes through it.
                _Channel.RequestChannel(this);
            }
            else
            {
                Log.Error("Could not get channel for " + base.Identity + " " + diagnosticInfo);
            }
            
            // Loading has to happen before the Register calls below, since they read their
            // sections from this configuration.
            _Configuration.Load(ConfigurationPath);
            // Both frame builders receive this data source itself.
            _ReadFrameBuilder = new ModbusReadRequestFrameBuilder(this);
            _WriteFrameBuilder = new ModbusWriteRequestFrameBuilder(this);
            _Configuration.Initialize();
            // Registration runs in order: read commands, write commands, device-to-host
            // converters, then host-to-device converters. A failing definition throws out of
            // Initialize, so the later registrations and LoadFDAConfiguration are skipped.
            RegisterReadHander();
            RegisterWriteHander();
            RegisterDeviceToHostConverter();
            RegisterHostToDeviceConvertor();
            base.LoadFDAConfiguration();
            
        }

        public IModbusDeviceConfiguration ModbusConfiguration
        {
            get { return _Configuration; }
        }


        /// <summary>
        /// Used to get IHostToDeviceConvertro instance from the HostToDeviceConvertorDictionary
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IHostToDeviceConverter GetHostToDeviceConvertor(string name)
        {
            IHostToDeviceConverter handler;
            // A missing name, or a name stored with a null converter, throws
            // ConfigurationException 5104 rather than returning null, while a null name makes
            // TryGetValue throw ArgumentNullException.
            _HostToDeviceConvertorDictionay.TryGetValue(name, out handler);
            if (handler == null)
            {
                throw new ConfigurationException(5104, name + " Host to Device Converter not found");

            }
            return handler;

        }

        /// <summary>
        /// Used to get IDeviceToHostConvertro instance from the HostToDeviceConvertorDictionary
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IDeviceToHostConverter GetDeviceToHostConvertor(string name)
        {
            IDeviceToHostConverter handler;
            // Same lookup rule as the host-to-device case: an unknown name throws
            // ConfigurationException 5104.
            _DeviceToHostConvertorDictionay.TryGetValue(name, out handler);
            if (handler == null)
            {
                throw new ConfigurationException(5104, name + " Device To Host Converter not found");

            }
            return handler;
        }


        /// <summary>
        /// Used to get IReadCommand type of instance from the ReadCommandDictionary
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IReadCommand GetReadCommand(string name)
        {
            IReadCommand handler;
            // An unknown read command name throws ConfigurationException 5104, which also stops
            // GetModbusItemsFromReadCommands and the top-level read.
            _ReadCommandDictionay.TryGetValue(name, out handler);
            if (handler == null)
            {
                throw new ConfigurationException(5104, name + " Read handler not found");

            }
            return handler;

        }

        /// <summary>
        /// This method is used to get Writecommand instance
        /// </summary>
        /// <param name="itemName">Itemname</param>
        /// <returns>Write Command Instance</returns>
        protected IWriteCommand GetWriteCommandForItem(string itemName)
        {
            // First resolves the item's definition, then its named write command; an unknown write
            // command name throws ConfigurationException 5104 from GetWriteCommand.
            ModbusCommandDefinition commandDef = _Configuration.GetDataItemDefinition(itemName);
            return GetWriteCommand(commandDef.WriteCommand);
        }

        /// <summary>
        /// This method is used to get Writecommand instance from the ReadCommandDictionary
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IWriteCommand GetWriteCommand(string name)
        {
            IWriteCommand handler;
            // An unknown write command name throws ConfigurationException 5104, which the
            // top-level Write catches per item.
            _WriteCommandDictionay.TryGetValue(name, out handler);
            if (handler == null)
            {
                throw new ConfigurationException(5104, name + " Write handler not found");

            }
            return handler;


        }

        /// <summary>
        /// This method is used to read data from the Modbus devices
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="item">ModbusItem</param>
        /// <param name="result">ModbusItemValueResult</param>
        /// <param name="diagnosticInfo">DiagnosticInfo</param>
        /// <returns>StatusCode</returns>
        public StatusCode Read(OperationContext context, ModbusItem item, out ModbusItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = new StatusCode(5100);
            result = null;
            diagnosticInfo = null;
            // The single item goes into a one-element collection and reuses the group read, so it
            // gets the same grouping, decoding and status handling.
            ModbusItemCollection modbusItems = new ModbusItemCollection();
            DiagnosticInfoCollection infoCollection = null;
            ModbusItemValueResultCollection resultCollection = null;

            modbusItems.Add(item);
            statusCode = Read(context, modbusItems, out resultCollection, out infoCollection);

            // Both collections hold exactly one entry, the one built for this item.
            diagnosticInfo = infoCollection[0];
            result = resultCollection[0];
            return statusCode;
        }


        public StatusCode Read(OperationContext context, ModbusItemCollection itemCollection, out ModbusItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection)
        {
            // Stays Bad when the collection is empty because no group is read; otherwise it ends
            // as the status of the last group read.
            StatusCode statusCode = StatusCode.Bad;

            infoCollection = new DiagnosticInfoCollection();
            resultCollection = new ModbusItemValueResultCollection();

            // Every item gets a result and an empty diagnostic up front, in input order, so items
            // in groups that fail still have a result. Later steps find each item's result by tag
            // name.
            foreach (ModbusItem item in itemCollection)
            {
                resultCollection.Add(new ModbusItemValueResult(item.Tag));
                infoCollection.Add(new DiagnosticInfo());
            }

            List<ModbusItemCollection> readList;

            // Items grouped by location type, each group sorted by address
            Dictionary<LocationType, SortedSet<ModbusItem>> locationDictionary = new Dictionary<LocationType, SortedSet<ModbusItem>>();

            foreach (ModbusItem item in itemCollection)
            {
                try
                {
                    if (!(locationDictionary.ContainsKey(item.Tag.LocationType)))
                    {
                        // The SortedSet is ordered by ModbusAddressCompare, and an item the
                        // comparer ranks equal to one already present is not added, so it is never
                        // read and keeps its initial result.
                        locationDictionary.Add(item.Tag.LocationType, new SortedSet<  ModbusItem>(new ModbusAddressCompare()));
                    }
                    locationDictionary[item.Tag.LocationType].Add(item);
                }
                catch (Exception e)
                {
                    // A failure on one item is logged and skipped, and the rest are still grouped.
                    Log.Error("Error in LocationDictionary", e);
                }
            }

            foreach (KeyValuePair<LocationType, SortedSet<ModbusItem>> locKVPair in locationDictionary)
            {
                // Groups are rebuilt for each location type, so items of different types never
                // share one request.
                readList = new List<ModbusItemCollection>();

                ModbusItemCollection modbusItems = null;

                // Starting value for the next expected address; the first item of a type opens a
                // new group unless its own address is -123.
                int address = -123;
                foreach (ModbusItem modBusItem in locKVPair.Value)
                {
                    // This allows us to put all of the coils that are not contiguous into multiple lists
                    if (address != modBusItem.Tag.Address)
                    {
                        modbusItems = new ModbusItemCollection();
                        readList.Add(modbusItems);
                    }

                    modbusItems.Add(modBusItem);

                    // Next expected address: a bit type advances by one, and any other type
                    // advances by Length/2, treating Length as bytes held in two-byte registers.
                    // For example, register 100 with Length 4 expects 102, so an item at 102 joins
                    // the group and one at 103 opens a new group, while coil 5 expects 6.
                    if ((locKVPair.Key == LocationType.Coil || locKVPair.Key == LocationType.InputBit))
                    {
                        address = modBusItem.Tag.Address + 1;
                    }
                    else
                        address = modBusItem.Tag.Address + (modBusItem.Tag.Length / 2);

                }

                // go through our list and read all the contiguous addresses in a single call see TSR-2305
                 foreach (ModbusItemCollection modbusItemCollectionToTread in readList)
                 {
                      DiagnosticInfo info = null;
                      ModbusFrame resultFrame = null;
                      ModbusFrame reqFrame = null;
                      try
                      {
                          // One request frame per group, addressed to this device's Address,
                          // covers the whole contiguous run.
                          reqFrame = _ReadFrameBuilder.BuildFrame(Address, modbusItemCollectionToTread);

                          // Each group is a separate round trip, and the shared statusCode is
                          // overwritten each time.
                          statusCode = Read(context, reqFrame, out resultFrame, out info);
                          // Each item of the group carries the group's status, which the read
                          // commands check before they use its value.
                          foreach (ModbusItem groupItem in modbusItemCollectionToTread)
                          {
                              resultCollection[resultCollection.IndexOf(groupItem.Tag.Name)].StatusCode = statusCode;
                          }

                          // Values are decoded only from a good reply that carries data; otherwise
                          // each item in the group keeps the value its result was created with,
                          // alongside the group's status.
                          if (StatusCode.IsGood(statusCode) && resultFrame != null && resultFrame.Data != null)
                          {
                              // Two cursors into the reply data: resultsIndex is the byte offset
                              // for register items, and resultsBitIndex counts bit items in group
                              // order.
                              int resultsIndex = 0;
                              int resultsBitIndex = 0;
                              foreach (ModbusItem modBusItem in modbusItemCollectionToTread)
                              {                                 
                                  MemoryStream stream = null;


                                  if ((locKVPair.Key == LocationType.Coil ||locKVPair.Key == LocationType.InputBit))
                                  {    
                                      // Bit items are packed eight per byte, lowest bit first, so
                                      // the tenth bit item (index 9) reads byte 1 with mask 0x02.
                                      resultsIndex = resultsBitIndex / 8;
                                      
                                      byte mask = 0x01;
                                      mask <<= resultsBitIndex % 8;
                                      byte result = 0x00;

                                      if ((resultFrame.Data[resultsIndex] & mask) == mask)
                                      {
                                          result = 0x01;                                          
                                      }                                     

                                      // The tested bit becomes a one-byte value, either 0x01 or
                                      // 0x00.
                                      stream = new MemoryStream();
                                      stream.WriteByte(result);
                                      stream.Position = 0;
                                       resultsBitIndex++;
                                  }
                                  else
                                  {
                                      try
                                      {
                                          // Register items take Length bytes each in order, so
                                          // items of Length 4 then 2 read bytes 0–3 and 4–5. If a
                                          // slice runs past the data, the constructor throws, the
                                          // stream stays null and the cursor does not move.
                                          stream = new MemoryStream(resultFrame.Data, resultsIndex, modBusItem.Tag.Length);
                                          resultsIndex += modBusItem.Tag.Length;
                                      }
                                      catch (Exception e )
                                      {
                                          Log.Error("Item Tag :", e);
                                          Log.Error(modBusItem.Tag.ToString());
                                      }
                                  }

                                  ModbusItemValueResult value = resultCollection[resultCollection.IndexOf(modBusItem.Tag.Name)];
                                  // A failed slice stores null, and ToArray copies just the item's
                                  // bytes out of the shared reply buffer.
                                  value.Value = (stream == null) ? null : stream.ToArray();
                              }
                          }
                      }
                      catch (ConfigurationException config)
                      {
                          // Only ConfigurationException is caught here; it is logged and the loop
                          // moves to the next group, while any other exception leaves this method.
                          Log.Error("Failed to Read Data:", config);

                      }
                  }
            }
            return statusCode;
        }

        /// <summary>
        /// This method is used to read data from the Modbus devices
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="reqFrame">ModbusFrame</param>
        /// <param name="diagnosticInfo">DiagnosticInfo</param>
        /// <param name="resFrame">ModbusFrame</param>
        /// <returns>StatusCode</returns>
        public StatusCode Read(OperationContext context, ModbusFrame reqFrame,out ModbusFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            // Stays Bad and is returned as it is when there is no channel.
            StatusCode statusCode = StatusCode.Bad;
           
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();

            // Read queries use the read delay and writes use the write delay, both with the shared
            // retry delay.
            IChannelQuery channelQuery = new ChannelQuery()
            {
                Context =context,
                Delay = base.ReadDelay,
                RetryDelay = base.RetryDelay
            };


            diagnosticInfo = new DiagnosticInfo();
           
            
            // The message is built before the channel check, so an exception from the builder
            // surfaces even when no channel exists.
            channelQuery.Data = _ReadMessageBuilder.BuildMessage(reqFrame);

            if (_Channel == null)
            {
                Log.Debug("Failed to get data from device.. No channel available");
                diagnosticInfo = new DiagnosticInfo(statusCode);
                return statusCode;
            }

            // The channel's status and diagnostic become the defaults; the cases below may replace
            // the status.
            IChannelResponse response = _Channel.ExecuteQuerySync(channelQuery);
            statusCode = response.StatusCode;
            diagnosticInfo = response.DiagnosticInfo;

            // Falls back to a diagnostic built from the status when the channel supplied none.
            if (response.DiagnosticInfo == null)
            {
                diagnosticInfo = new DiagnosticInfo(statusCode);
            }
       
            // Branches on the channel's own code; even a successful transfer has its reply checked
            // before the status becomes Good.
            switch (response.StatusCode.Code)
            {
                case (int)ResultCode.DATA_READ_SUCCESS:
                    if (response.Data == null)
                    {
                        Log.Debug("Failed to get data from device..  Null data error");
                        // Communication status 1 is set after each failed exchange in this method,
                        // and 0 only after a parsed reply that is not an exception frame.
                        SetCommunicationStatus(1);

                        statusCode = new StatusCode(5100);
                    }
                    // Shorter than an exception reply (3 bytes over TCP, which carries no CRC)
                    // is insufficient data; an exception reply goes on to the parser.
                    else if (response.Data != null && response.Data.Length < 3)
                    {
                        
                        SetCommunicationStatus(1);
                        
                        Log.Debug("Failed to get data from device..  Insufficient data error. Data received " + response.Data.Length);
                        statusCode = new StatusCode(5100);
                    }
                    else  
                            
                    {
                        try
                        {
                            resFrame = _MessageParser.Parse(response.Data);
                            statusCode = new StatusCode(0);

                            // A reply for another slave or function sets 5100 but checking goes
                            // on: an exception frame still throws, and otherwise communication
                            // status becomes 0 even though the read reports failure.
                            if (reqFrame.SlaveAddress != resFrame.SlaveAddress || reqFrame.FunctionCode != resFrame.FunctionCode)
                            {
                                Log.Debug("Failed to get data from device.. Invalied response" );
                                statusCode = new StatusCode(5100);

                            }

                            if (resFrame.IsErrorFrame)
                            {
                                // Caught just below, so a device exception reply becomes 5100, and
                                // resFrame still holds the parsed exception frame.
                                throw new ModbusException(resFrame.ErrorCode);
                            }
                            
                            SetCommunicationStatus(0);
                        }
                        catch (Exception e)
                        {
                            Log.Error(string.Format("Exception while parsing Modbus frame data, for address {0}", reqFrame.Address), e);
                            statusCode = new StatusCode(5100);
                        }
                    }
                    break;
                // For timeout, port-in-use and invalid-length codes, the channel's own status is
                // returned and communication status is set to 1.
                case (int)ModbusStatusCode.Timeout:
                    SetCommunicationStatus(1);

                    Log.Debug("Failed to get data from device.. Error Code " + response.StatusCode);
                    break;
                case (int)ModbusStatusCode.PortInUse:
                    SetCommunicationStatus(1);

                    Log.Debug("Failed to get data from device due to timeout.. Error Code " + response.StatusCode);
                    break;
                case (int)ModbusStatusCode.InvalidLength:
                    SetCommunicationStatus(1);

                    Log.Debug("Failed to get data from device due to insufficient data.. Error Code " + response.StatusCode);
                    break;
                // Any other code is returned unchanged and leaves communication status as it was.
                default:
                    Log.Debug("Failed to get data from device.. Error Code " + response.StatusCode);
                    break;
            }
            return statusCode;
        }

        /// <summary>
        /// This method is used to write data into Modbus devices
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="item">ModbusItemValue</param>
        /// <param name="result">ModbusItemResult</param>
        /// <param name="info">DiagnosticInfo</param>
        /// <returns>StatusCode</returns>
        public StatusCode Write(OperationContext context, ModbusItemValue item, out ModbusItemResult result, out DiagnosticInfo info)
        {
            StatusCode statusCode = StatusCode.Good;

            info = null;
            // The item result starts at 5100 and changes only when a response frame arrives: 5111
            // for an exception frame, or 0 when the status is good.
            result =new ModbusItemResult(item.Tag,(StatusCode)5100);

            // Built outside the try, so an exception from the frame builder reaches the caller;
            // Address is narrowed to short here.
            ModbusFrame reqFrame = _WriteFrameBuilder.BuildFrame((short)Address, item);
            result.RequestFrame = reqFrame;

            try
            {
                ModbusFrame resFrame = null;
                statusCode = Write(context, reqFrame,out resFrame, out info);
                result.ResponseFrame = resFrame;

                if (result.ResponseFrame.IsErrorFrame)
                {
                    result.StatusCode = (StatusCode)5111;
                }

                // A good status takes precedence over the 5111 set just above.
                if (StatusCode.IsGood(statusCode))
                {
                    result.StatusCode = (StatusCode)0;
                }             
               
                
            }
            catch (Exception e)
            {
                Log.Error("Exception while writing ", e);
                // Any exception, including a null response frame when the lower write fails, marks
                // the item result Bad; the returned status keeps the lower write's failure, and is
                // Bad when the exception came before any.
                result.StatusCode = (StatusCode)StatusCode.Bad.Code;
                if (StatusCode.IsGood(statusCode))
                {
                    statusCode = StatusCode.Bad;
                }
            }

            return statusCode;
        }

        /// <summary>
        /// This method is used to write data into Modbus devices
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="reqFrame">ModbusFrame</param>
        /// <param name="diagnosticInfo">DiagnosticInfo</param>
        /// <param name="resFrame">ModbusFrame</param>
        /// <returns>StatusCode</returns>
        public StatusCode Write(OperationContext context, ModbusFrame reqFrame,out ModbusFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            // Returned unchanged when there is no channel.
            StatusCode result = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();

            IChannelQuery channelQuery = new ChannelQuery()
            {
                Context = context,
                Delay =  base.WriteDelay,
                RetryDelay = base.RetryDelay
            };
            IChannelResponse response = null;
            if (_Channel == null)
            {
                Log.Error("Failed to write data to device.. No channel available");
                diagnosticInfo = new DiagnosticInfo(result);
                return result;
            }
            // Only a ConfigurationException from building or sending is caught, and its status and
            // diagnostic are returned; other exceptions pass to the caller.
            try
            {                
                channelQuery.Data = _WriteMessageBuilder.BuildMessage(reqFrame);
                response = _Channel.ExecuteQuerySync(channelQuery);
                result = response.StatusCode;
                diagnosticInfo = response.DiagnosticInfo;
                
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo((int)result.Code);
                }

            }
            catch (ConfigurationException ex)
            {
                Log.Debug(ex + reqFrame.Address.ToString());

                diagnosticInfo = ex.DiagnosticInfo;
                return ex.StatusCode;
            }
            // The response is set by this point, since every path where the query did not complete
            // has already left the method.
            switch (response.StatusCode.Code)
            {
                case (int)ResultCode.DATA_READ_SUCCESS:
                    if (response.Data == null)
                    {
                        Log.Error("Device returned null data during write");
                        result = new StatusCode(5100);
                    }
                    // Shorter than an exception reply (3 bytes over TCP) is insufficient data.
                    else if (response.Data != null && response.Data.Length < 3)
                    {
                        Log.Error("Device returned insufficient data during write Response length : "+response.Data.Length);
                        // Unlike a read, a short write reply reports InvalidLength rather than
                        // 5100.
                        result = new StatusCode((int)ModbusStatusCode.InvalidLength);
                    }
                    else
                    {
                        try
                        {
                            resFrame = _MessageParser.Parse(response.Data);
                            result = new StatusCode(0);

                            // A mismatched slave or function sets 5100, and the reply is still
                            // checked for an exception frame.
                            if (reqFrame.SlaveAddress != resFrame.SlaveAddress || reqFrame.FunctionCode != resFrame.FunctionCode)
                            {
                                Log.Error("Failed to get data from device.. Invalied response");
                                result = new StatusCode(5100);
                            }

                            if (resFrame.IsErrorFrame)
                            {
                                Log.Error(" We got an modbus exception"+reqFrame.Address.ToString());
                                // The device's exception code becomes the status; the catch below
                                // returns it with the exception's diagnostic, and resFrame keeps
                                // the exception frame. Other parse exceptions are not caught here.
                                throw new  ConfigurationException((StatusCode)(int)resFrame.ErrorCode);
                            }
                        }
                        catch (ConfigurationException e)
                        {
                            diagnosticInfo = e.DiagnosticInfo;
                            return e.StatusCode;
                        }
                    }
                    break;
                // Failure codes are only logged: the channel's status is returned and, unlike
                // reads, communication status is not changed.
                case (int)ModbusStatusCode.Timeout:
                    Log.Error("Failed to write data to device.. Error Code " + response.StatusCode);
                    break;
                case (int)ModbusStatusCode.PortInUse:
                    Log.Error("Failed to write data to from device due to timeout.. Error Code " + response.StatusCode);
                    break;
                case (int)ModbusStatusCode.InvalidLength:
                    Log.Error("Failed to write data to device due to insufficient data.. Error Code " + response.StatusCode);
                    break;
                default:
                    Log.Error("Failed to write data to device.. Error Code " + response.StatusCode);
                    break;
            }
            return result;            
        }
        #endregion

        #region IDPIExecutive Members
        /// <summary>
        /// This method is used to get the modbus traffic information
        /// </summary>
        /// <param name="position">Position</param>
        /// <param name="count">Count</param>
        /// <returns>Traffic Information</returns>
        public override List<IOBuffer> GetChannelTrafficData(int position, int count)
        {
            // Without a channel, an empty list is returned rather than null.
            if (_Channel!=null)
            {                
                return _Channel.GetChannelTrafficData(position, count);
            }
            return new List<IOBuffer>();
        }


        public override DiagnosticInfo ExecuteTask(string taskName)
        {
            // Returned with Bad when the task is not defined, has no type, or does not produce a
            // SOLRELIOTask.
            DiagnosticInfo diagnostic = new DiagnosticInfo()
            {
                StatusCode = StatusCode.Bad
            };

            // Looks up the task definition by name in the device configuration.
            TaskDefinition task = ModbusConfiguration.GetTaskDefinition(taskName);

            if (task == null || string.IsNullOrEmpty(task.Type))
            {
                return diagnostic;
            }
            Type instanceType = TypeLoader.LoadType(task.Type);
            // The task type must have a constructor taking (string name, this data source); a type
            // that is not a SOLRELIOTask is dropped and the call reports Bad.
            SOLRELIOTask solrelioTask = Activator.CreateInstance(instanceType, task.Name, this) as SOLRELIOTask;
            if (solrelioTask != null)
            {
                // Each call creates and starts a new instance, even for a task name already
                // running. The ID returned in Data is what GetData, GetTaskStatus and CloseTask
                // look up.
                base._Tasks.Add(solrelioTask);
                solrelioTask.Start();
                diagnostic.Data = solrelioTask.ID;
                diagnostic.StatusCode = StatusCode.Good;
            }
            return diagnostic;
        }

        public override object GetData(string taskID)
        {
            // An unknown or empty ID gives null.
            SOLRELIOTask task = GetTask(taskID);
            if (task != null)
            {
                return task.GetData();
            }

            return null;
        }

        public override SOLRELIOTaskStatus GetTaskStatus(string taskID)
        {
            // An unknown or empty ID gives SOLRELIOTaskStatus.None.
            SOLRELIOTask task = GetTask(taskID);
            if (task != null)
            {
                return task.GetTaskStatus();
            }
            return SOLRELIOTaskStatus.None;
        }


        public override SOLRELIOTask GetTask(string taskID)
        {
            // Linear scan by ID: an empty ID, no task list or an empty list gives null, and when
            // IDs repeat, the first listed task wins.
            if (!string.IsNullOrEmpty(taskID) && _Tasks != null && _Tasks.Count > 0)
            {
                foreach (SOLRELIOTask task in _Tasks)
                {
                    if (task.ID == taskID)
                    {
                        return task;
                    }

                }
            }
            return null;
        }

        public override bool CloseTask(string taskID)
        {
            // Stopping does not remove the task from the list, so later lookups still find it; the
            // result is false for an unknown ID, otherwise whatever Stop reports.
            SOLRELIOTask task = GetTask(taskID);
            if (task != null)
            {
                return task.Stop();
            }

            return false;
        }

        #endregion

        #region private Methods

        #region ReadCommand
        /// <summary>
        /// This method is used to register the ReadCommand with the ReaderCommandDictionary
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="readCommand">ReadCommand instance</param>
        public void RegisterReadCommand(string name, IReadCommand readCommand)
        {
            // Indexer assignment, so registering a name again replaces the command instead of
            // throwing.
            _ReadCommandDictionay[name] = readCommand;
        }

        /// <summary>
        /// This method is used to register ReadHander
        /// </summary>
        /// <param name="readCommandDefinition">ElementTypeDefinition</param>
        public void RegisterReadHander(ElementTypeDefinition readCommandDefinition)
        {
            try
            {
                // A fresh container per definition holds only this data source, registered under
                // IModbusDataSource, and the configured target type under the key "type", from
                // which the command is resolved.
                var container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                container.AddComponent("type", readCommandDefinition.TargetType);
                IReadCommand targetInstance = container.Resolve<IReadCommand>("type");
                RegisterReadCommand(readCommandDefinition.Name, targetInstance);

            }
            catch (Exception e)
            {
                // Any failure is logged with its cause and rethrown as a plain Exception naming
                // the definition, which stops the registration loop and Initialize.
                Log.Error("RegisterReadHander ", e);
                throw new Exception("Could not create ReadCommand type definition for " + readCommandDefinition.Name);
            }
        }

        /// <summary>
        /// This method is used to register ReadHander
        /// </summary>
        private void RegisterReadHander()
        {
            // A missing section is logged and nothing is registered, so every later GetReadCommand
            // throws ConfigurationException 5104.
            Section sec = _Configuration.GetSection("readCommandSection");

            if (sec == null)
            {
                Log.Error("Could not find readCommandSection in configuration");
                return;
            }

            // The foreach casts each child to ElementTypeDefinition and registers in section
            // order, so a later duplicate name overwrites an earlier one.
            foreach (ElementTypeDefinition readCommandDefinition in sec.Children)
            {
                RegisterReadHander(readCommandDefinition);
            }
        } 
        #endregion

        #region WriteCommand
        /// <summary>
        /// This method is used to register two parameters.
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="writeCommand">WriteCommand</param>
        public void RegisterWriteCommand(string name, IWriteCommand writeCommand)
        {
            // Indexer assignment, so registering a name again replaces the write command.
            _WriteCommandDictionay[name] = writeCommand;
        }
      
        /// <summary>
        /// This method is used register WriteHander.
        /// </summary>
        /// <param name="writeCommandDefinition">ElementTypeDefinition</param>
        public void RegisterWriteHander(ElementTypeDefinition writeCommandDefinition)
        {
            try
            {
                // Same container setup as for read commands, resolving an IWriteCommand from the
                // configured target type.
                var container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                container.AddComponent("type", writeCommandDefinition.TargetType);
                IWriteCommand targetInstance = container.Resolve<IWriteCommand>("type");
                RegisterWriteCommand(writeCommandDefinition.Name, targetInstance);
            }
            catch (Exception e)
            {
                // The failure is logged, then rethrown as a plain Exception that ends Initialize.
                Log.Error("Exception Captured :", e);
                throw new Exception("Could not create WriteCommand type definition for " + writeCommandDefinition.Name);
            }
        }

        /// <summary>
        /// This method is used register WriteHander.
        /// </summary>
        private void RegisterWriteHander()
        {
           // Without this section no write command is registered, so every item write later fails
           // its lookup with ConfigurationException 5104.
           Section sec = _Configuration.GetSection("writeCommandSection");

            if (sec == null)
            {
                Log.Error("Could not find writeCommandSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition writeCommandDefinition in sec.Children)
            {
                RegisterWriteHander(writeCommandDefinition);
            }
        } 
        #endregion

    
        #region HostToDeviceConvertor
        /// <summary>
        /// This method is used to register HostToDeviceConvertor.
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="hostToDeviceConvertor">hostToDeviceConvertor instance</param>
        public void RegisterHostToDeviceConvertor(string name, IHostToDeviceConverter hostToDeviceConvertor)
        {
            // Indexer assignment, so registering a name again replaces the converter.
            _HostToDeviceConvertorDictionay[name] = hostToDeviceConvertor;
        }

        /// <summary>
        /// This method is used to register host to Device Convertor. 
        /// </summary>
        /// <param name="hostToDeviceDefinition">ElementTypeDefinition</param>
        public void RegisterHostToDeviceConvertor(ElementTypeDefinition hostToDeviceDefinition)
        {
            try
            {
                var container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                container.AddComponent("type", hostToDeviceDefinition.TargetType);
                IHostToDeviceConverter targetInstance = container.Resolve<IHostToDeviceConverter>("type");
                // The converter is initialised before it is stored; if its Initialize throws, it
                // is never registered and the failure is rethrown below.
                targetInstance.Initialize();
                RegisterHostToDeviceConvertor(hostToDeviceDefinition.Name, targetInstance);
            }
            catch (Exception e)
            {
                Log.Error("Exception Captured :", e);
                throw new Exception("Could not create HostToDeviceConvertor type definition for " + hostToDeviceDefinition.Name);
            }
        }

        /// <summary>
        /// This method is used to register host to Device Convertor. 
        /// </summary>
        private void RegisterHostToDeviceConvertor()
        {
            // Without this section no host-to-device converter is registered, and
            // GetHostToDeviceConvertor throws 5104 for every name.
            Section sec = _Configuration.GetSection("hostToDeviceConverterSection");

            if (sec == null)
            {
                Log.Error("Could not find hostToDeviceConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition hostToDeviceDefinition in sec.Children)
            {
                RegisterHostToDeviceConvertor(hostToDeviceDefinition);
            }
        } 
        #endregion

        #region DeviceToHostConverter
        /// <summary>
        /// This method is used to register DeviceToHostConverter.
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="deviceToHostHandler">deviceToHostHandler instance</param>
        public void RegisterDeviceToHostConverter(string name, IDeviceToHostConverter deviceToHostHandler)
        {
            // Indexer assignment, so registering a name again replaces the converter.
            _DeviceToHostConvertorDictionay[name] = deviceToHostHandler;
        }

        /// <summary>
        /// This method is used to register Device to Host Converter.
        /// </summary>
        /// <param name="deviceToHostDefinition">Device To Host Definition</param>
        public void RegisterDeviceToHostConverter(ElementTypeDefinition deviceToHostDefinition)
        {
            try
            {
                var container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IModbusDataSource), this);
                container.AddComponent("type", deviceToHostDefinition.TargetType);
                IDeviceToHostConverter targetInstance = container.Resolve<IDeviceToHostConverter>("type");
                // Initialised before it is stored, exactly as for host-to-device converters.
                targetInstance.Initialize();
                RegisterDeviceToHostConverter(deviceToHostDefinition.Name, targetInstance);
            }
            catch (Exception e)
            {
                Log.Error("Exception captured at DeviceTo Host Converters", e);
                throw new Exception("Could not create DeviceToHost type definition for " + deviceToHostDefinition.Name);
            }
        }
        /// <summary>
        /// This method is used to register Device to Host Converter.
        /// </summary>
        private void RegisterDeviceToHostConverter()
        {
            // Without this section no device-to-host converter is registered, and
            // GetDeviceToHostConvertor throws 5104 for every name.
            Section sec = _Configuration.GetSection("deviceToHostConverterSection");

            if (sec == null)
            {
                Log.Error("Could not find deviceToHostConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition deviceToHostDefinition in sec.Children)
            {
                RegisterDeviceToHostConverter(deviceToHostDefinition);
            }
        } 
        #endregion

     
        #endregion

        #region DataSource Implementaion



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connectionProperties">ConnectionProperties</param>
        /// <param name="solrelioApplication">SOLRELIOApplication</param>
        public ModbusDataSource(NamedProperties connectionProperties, IDPIApplication solrelioApplication)
            : base(connectionProperties, solrelioApplication)
        {
            // The connection properties are set on the base again, and the identity is built from
            // them with its device type fixed to PhysicalDevice.
            base.ConnectionProperties = connectionProperties;
            base.Identity = new ModbusDeviceIdentity(connectionProperties);
            base.Identity.DeviceType = "PhysicalDevice";
        }

        /// <summary>
        /// This method is used create the read handler with respect to ItemCollection.
        /// </summary>
        /// <param name="itemsToRead">ReadRequest</param>
        /// <returns>dictionary</returns>
        private Dictionary<string, ItemCollection> GetReadCommandItemsMap(ItemCollection itemsToRead)
        {
            // Groups the requested items by the read command named in each item's definition; for
            // example, A and B naming X and C naming Y give {X: [A, B], Y: [C]}.
            Dictionary<string, ItemCollection> readCommandItemCollectionMap = new Dictionary<string, ItemCollection>();

            foreach (Item item in itemsToRead)
            {
                ModbusCommandDefinition commandDefinition = null;
                try
                {
                    // An item whose definition lookup throws is logged and left out of the map, so
                    // the top-level read leaves its result and diagnostic slots null.
                    commandDefinition = _Configuration.GetDataItemDefinition(item.Name);
                    ItemCollection collection = null;
                    readCommandItemCollectionMap.TryGetValue(commandDefinition.ReadCommand, out collection);
                    if (collection == null)
                    {
                        collection = new ItemCollection();
                        collection.Add(item);
                        readCommandItemCollectionMap.Add(commandDefinition.ReadCommand, collection);

                    }
                    else if (!collection.Contains(item))
                    {
                        // An item already in the command's group is not added a second time.
                        collection.Add(item);
                    }

                }
                catch (Exception e)
                {
                    Log.Error("Error occured at GetReadItemCollectionMap", e);
                }

            }
            return readCommandItemCollectionMap;
        }


        /// <summary>
        /// This method is used create the ModbusItem collection.
        /// </summary>
        /// <param name="readCommandItemCollectionMap">Dictionary</param>
        /// <returns>itemCollection</returns>
        private ModbusItemCollection GetModbusItemsFromReadCommands(Dictionary<string, ItemCollection> readCommandItemCollectionMap)
        {
            // Merges the Modbus items each command needs, keeping one item per Tag (compared with
            // ==), so a register shared by several commands is read once.
            ModbusItemCollection itemCollection = new ModbusItemCollection();
            foreach (KeyValuePair<string, ItemCollection> entry in readCommandItemCollectionMap)
            {
                // GetReadCommand throws for an unknown name, so the exception leaves this method
                // and the top-level read.
                IReadCommand readCommand = GetReadCommand(entry.Key);
                if (readCommand != null)
                {
                    ModbusItemCollection readCommandParameters = readCommand.GetReadCommandParameters(entry.Value);
                    foreach (ModbusItem readCommandParameter in readCommandParameters)
                    {
                        if (itemCollection.Find(p => p.Tag == readCommandParameter.Tag) == null)
                        {
                            itemCollection.Add(readCommandParameter);
                        }
                    }
                }
                else
                {
                    Log.Error(string.Format("ModbusDataSource::GetModbusItemCollection: ReadCommand is not found for {0} ", entry.Key));
                }

            }
            return itemCollection;
        }

        /// <summary>
        /// This method is used to read data from the ItemCollection.
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="itemsToRead">ItemCollection</param>
        /// <param name="values">ItemValueResult</param>
        /// <param name="diagnosticInfos">DiagnosticInfoCollection</param>
        /// <returns>StatusCode</returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead,
            out ItemValueResult[] values, out  DiagnosticInfo[] diagnosticInfos)
        {
            StatusCode statusCode = StatusCode.Bad;
            Guard.ArgumentNotNull(itemsToRead, "itemsToRead");
            // The arrays are sized to the request and returned as they are; slots for items no
            // command handled stay null.
            ItemValueResult[] results = new ItemValueResult[itemsToRead.Count];
            DiagnosticInfo[] diagnostics = new DiagnosticInfo[itemsToRead.Count];
            values = results;
            diagnosticInfos = diagnostics;
            Dictionary<string, ItemCollection> readCommandItemCollectionMap = GetReadCommandItemsMap(itemsToRead);
            ModbusItemCollection readCommandParameters = GetModbusItemsFromReadCommands(readCommandItemCollectionMap);
            ModbusItemValueResultCollection readCommandResultCollection = null;
            DiagnosticInfoCollection readCommandDiagnosticInfoCollection = null;
            // One raw read covers every command's Modbus items, and its returned status is not
            // used here.
            Read(context, readCommandParameters, out readCommandResultCollection, out readCommandDiagnosticInfoCollection);

            foreach (KeyValuePair<string, ItemCollection> entry in readCommandItemCollectionMap)
            {
                ItemValueResultCollection readResults = null;
                DiagnosticInfoCollection readDiagnostics = null;

                IReadCommand readCommand = GetReadCommand(entry.Key);
                // Each command is given the whole raw result set before it is asked to read its
                // own items.
                readCommand.SetReadResult(readCommandResultCollection, readCommandDiagnosticInfoCollection);
                // statusCode is overwritten for each command, so the returned status is that of
                // the last command enumerated.
                statusCode = readCommand.Read(context, entry.Value, out readResults, out readDiagnostics);

                try
                {
                    foreach (Item item in entry.Value)
                    {
                        // itemsIndex places the result in the caller's order, and the value is
                        // taken from the command's output at the item's position within that
                        // command's input.
                        int itemsIndex = itemsToRead.IndexOf(item);
                        int entryIndex = entry.Value.IndexOf(item);
                        // A success status together with a null value for any item turns the
                        // returned code into 5104.
                        if (readResults[entryIndex].Value == null && statusCode.Code == (int)ResultCode.DATA_READ_SUCCESS)
                        {
                            statusCode.Code = 5104;
                        }

                        results.SetValue(readResults[entryIndex], itemsIndex);
                        diagnostics.SetValue(readDiagnostics[entryIndex], itemsIndex);
                    }
                }
                catch (Exception e)
                {
                    // An index or array failure is logged and the remaining commands still run;
                    // items of this command not yet placed stay null.
                    Log.Error("Failed to load Item in keyvaluePair", e);
                }

            }
            return statusCode;
        }



        /// <summary>
        /// This method is used to write the data into the ItemCollection.
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="itemsToWrite">ItemValueCollection</param>
        /// <param name="results">ItemResult</param>
        /// <param name="diagnosticInfoCollection">DiagnosticInfoCollection</param>
        /// <returns>StatusCode</returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite,
                    ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Bad;
            foreach (ItemValue item in itemsToWrite)
            {
                ItemResult result = null;
                DiagnosticInfo info = null;

                try
                {
                    // A missing definition or write command throws ConfigurationException, which
                    // is logged and leaves this item's result null with the exception's
                    // diagnostic; other exceptions leave the method.
                    IWriteCommand handler = GetWriteCommandForItem(item.Name);
                    statusCode = handler.Write(context, item, out result, out info);
                }
                catch (ConfigurationException ex)
                {
                    Log.Error(ex + item.Name);
                    info = ex.DiagnosticInfo;
                }
                // Slots are found with IndexOf and bounds-checked, so result or diagnostic arrays
                // shorter than the request simply skip the extra items.
                int index = itemsToWrite.IndexOf(item);
                if (index != -1 && index < results.Length)
                {
                    results[index] = result;
                }

                if (index != -1 && index < diagnosticInfoCollection.Length)
                {
                    diagnosticInfoCollection[index] = info;
                }
            }

            foreach (ItemValue item in itemsToWrite)
            {
                int index = itemsToWrite.IndexOf(item);
                // Any slot still null for a requested item gets a result with status 5111.
                if (index != -1 && index < results.Length && results[index] == null)
                {
                    ItemResult itemresult = new ItemResult(new ItemIdentifier(item.Name));
                    itemresult.StatusCode = (StatusCode)5111;
                    results[index] = itemresult;
                }
            }


            // Scans from the start: a null slot sets 5111, and the first non-success result ends
            // the scan without changing the status. With two items and a results array of three,
            // slot 2 stays null and gives 5111 only if both earlier results are successes.
            foreach (ItemResult result in results)
            {
                if (result == null)
                {
                    statusCode.Code = 5111;
                    break;
                }

                if (result != null && result.StatusCode.Code != (int)ResultCode.DATA_READ_SUCCESS)
                {
                    break;
                }
            }



            return statusCode;
        }

        public override void SetConnectionParameters(NamedProperties properties)
        {
            // An address change applies only when both the new and the current properties contain
            // ADDRESS and the values differ. It sets Address, which writes Identity.Address and
            // throws on a non-numeric value, and also updates Identity["ADDRESS"] when that key
            // exists.
            if (properties.ContainsKey("ADDRESS") &&
                ConnectionProperties.ContainsKey("ADDRESS") &&
                properties["ADDRESS"] != ConnectionProperties["ADDRESS"])
            {
                Address = Convert.ToInt32(properties["ADDRESS"]);
                if (Identity.ContainsKey("ADDRESS") &&
                    Identity["ADDRESS"] != properties["ADDRESS"])
                {
                    Identity["ADDRESS"] = properties["ADDRESS"];
                }
            }

            // Baud rate, parity and stop bits are copied into the identity only when the key is in
            // the new properties, the current properties and the identity, and the new value
            // differs from both.
            if (properties.ContainsKey("BAUDRATE") &&
                ConnectionProperties.ContainsKey("BAUDRATE") &&
                properties["BAUDRATE"] != ConnectionProperties["BAUDRATE"]
                && Identity.ContainsKey("BAUDRATE") &&
                Identity["BAUDRATE"] != properties["BAUDRATE"])
            {
                Identity["BAUDRATE"] = properties["BAUDRATE"];
            }
            if (properties.ContainsKey("PARITY") &&
                ConnectionProperties.ContainsKey("PARITY") &&
                properties["PARITY"] != ConnectionProperties["PARITY"]
                && Identity.ContainsKey("PARITY") &&
                Identity["PARITY"] != properties["PARITY"])
            {
                Identity["PARITY"] = properties["PARITY"];
            }

            if (properties.ContainsKey("STOP_BITS") &&
                ConnectionProperties.ContainsKey("STOP_BITS") &&
                properties["STOP_BITS"] != ConnectionProperties["STOP_BITS"]
                && Identity.ContainsKey("STOP_BITS") &&
                Identity["STOP_BITS"] != properties["STOP_BITS"])
            {
                Identity["STOP_BITS"] = properties["STOP_BITS"];
            }

            // The comparisons above use ConnectionProperties as they were before this base call.
            base.SetConnectionParameters(properties);

        }

        #endregion



    }
}
