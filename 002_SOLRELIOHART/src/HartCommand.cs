/*
 * Builds, sends and decodes one HART command for a device data source. A subclass fills
 * _Request.Parameters and _Response.Parameters and then calls ExecuteCommand. ExecuteCommand uses
 * Pack to turn the request into a HartFrame, addressed either by short polling address or by long
 * manufacturer and device ID, and hands the bytes to the channel. It then polls until the
 * asynchronous result completes or 30 seconds pass, maps the reply status to a StatusCode, and
 * calls Unpack to slice the reply data into the response parameters in order. Transport failures
 * set the data source's communication status to 1, and a decoded reply sets it to 0; the list-form
 * Read and Write throw here, and the single-item overloads delegate to them.
 */
using System;
using System.Linq;
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Util;


namespace SOLRELIO.HART
{
    public abstract class HartCommand
    {
        #region Properties
        public int Number
        {
            get { return _Number; }
            set { _Number = value; }
        }
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public HartFrameType FrameType
        {
            get { return _FrameType; }
            set { _FrameType = value; }
        }

        #endregion

        #region Private Data
        /// <summary>
        /// Upper bound of 30 seconds that ExecuteCommand waits for the channel's asynchronous
        /// result before returning Bad.
        /// </summary>
        private const int _TransactionTimeOut = 30000;//milliseconds

        protected HartConfiguration _Configuration;
        /// <summary>
        /// Pack serializes request parameters in collection order, and Unpack fills response
        /// parameters in collection order, so each list must match the byte layout of the command's
        /// request and reply data.
        /// </summary>
        public HartCommandRequest _Request;
        public HartCommandResponse _Response;
        public CommandStatusDefinition _CommandStatus;
        protected HartCommandDefinition _Tag;
        /// <summary>
        /// _HartSource and _HartDataSource hold the same data source cast two ways; either is null
        /// if the source does not implement that type, and Pack uses both.
        /// </summary>
        protected IHartDataSource _HartSource = null;
        protected IChannel _Channel = null;
        protected HartDataSource _HartDataSource = null;

        private int _Number;
        private string _Name;
        /// <summary>
        /// Short is only the default; the full constructor replaces it with the frame type mapped
        /// from the definition by the configuration.
        /// </summary>
        private HartFrameType _FrameType = HartFrameType.Short;

        #endregion

        #region Constructors
        /// <summary>
        /// Only the request and response are created; channel, configuration, definition and data
        /// sources stay null.
        /// </summary>
        public HartCommand() //for test only
        {
            _Request = new HartCommandRequest();
            _Response = new HartCommandResponse();
        }

        /// <summary>
        /// Without a definition or configuration, Number, Name and FrameType keep their defaults
        /// until set through the properties, and _Channel stays null.
        /// </summary>
        public HartCommand(IDataSource dataSource)
        {
            _Request = new HartCommandRequest();
            _Response = new HartCommandResponse();

            _HartSource = dataSource as IHartDataSource;
            _HartDataSource = dataSource as HartDataSource;
        }

        public HartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
        {
            Guard.ArgumentNotNull(dataSource, "dataSource");
            Guard.ArgumentNotNull(tag, "tag");
            Guard.ArgumentNotNull(config, "config");
            Guard.ArgumentNotNull(channel, "channel");

            _Channel = channel;
            _Request = new HartCommandRequest();
            _Response = new HartCommandResponse();
            _Configuration = config;
            _HartSource = dataSource as IHartDataSource;
            _HartDataSource = dataSource as HartDataSource;
            _Tag = tag;

            // The definition's frame type is translated through the configuration rather than used
            // directly.
            _FrameType = _Configuration.GetFrameType(_Tag.FrameType);
            _Number = Convert.ToInt32(_Tag.Number);
            _Name = _Tag.Name;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds a fresh response list from the definition's Reply tags, with name, length and
        /// data type but no value, ready for Unpack to fill.
        /// </summary>
        protected HartParameterCollection GetReadParameterCollection()
        {
            HartParameterCollection parameters = new HartParameterCollection();
            HartParameter parameter;
            foreach (HartParameterTag tmp in _Tag.Reply)
            {
                parameter = new HartParameter(tmp.Name, tmp.Length, tmp.DataType);
                parameters.Add(parameter);
            }

            return parameters;
        }

        /// <summary>
        /// Like the read list, but each request parameter also carries the definition's Value so
        /// Pack has something to serialize.
        /// </summary>
        protected HartParameterCollection GetWriteParameterCollection()
        {
            HartParameterCollection parameters = new HartParameterCollection();
            HartParameter parameter;
            foreach (HartParameterTag tmp in _Tag.Request)
            {
                parameter = new HartParameter(tmp.Name, tmp.Length, tmp.DataType, tmp.Value);
                parameters.Add(parameter);
            }

            return parameters;
        }



        #endregion

        #region Public Members

        public StatusCode ExecuteCommand()
        {
            // Starting at Bad means the timeout path returns Bad without further assignment.
            StatusCode status = StatusCode.Bad;

            byte[] commandBuffer = this.Pack();

            ChannelQuery query = new ChannelQuery();
            query.Data = commandBuffer;

            HiPerfTimer timer = new HiPerfTimer();


            // The query gets a priority-1 context when none is attached.
            if (null == query.Context)
            {
                query.Context = new OperationContext();
                query.Context.Priority = 1;
            }

            timer.Start(_TransactionTimeOut);

            // The as cast yields null for any result that is not an AsyncQueryResult; completion
            // is then observed by polling IsCompleted every 10 ms instead of blocking.
            AsyncQueryResult  queryResult =  _Channel.ExecuteQuery(query) as AsyncQueryResult;

            while (!queryResult.IsCompleted && !timer.IsExpired)
            {
                System.Threading.Thread.Sleep(10);
            }


            // On timeout the response data is cleared, the communication status is set to 1, and
            // the result is marked completed before returning Bad.
            if (timer.IsExpired)
            {
                queryResult.Response.Data = null;
                _HartSource.SetCommunicationStatus(1);

                queryResult.IsCompleted = true;
                return status;
            }

            SOLRELIO.Common.ErrorDefinition errorDefinition = null;

            if (queryResult.Response == null)
            {
                status = StatusCode.Bad;
                _HartSource.SetCommunicationStatus(1);

                return status;
            }

            // Write-protected and access-restricted codes are checked first and get fixed message
            // keys; next the definition's CommandStatus table is tried; any other code is passed
            // through unchanged.
            if (queryResult.Response.StatusCode.Code == (int)CommErrorCode.ERR_WRITE_PROTECTED)
            {
                status = new StatusCode(queryResult.Response.StatusCode.Code);
                status.Classification = "Error";
                status.Message = "res_in_write_protect_mode";
                status.SpecErrorCode = (int)CommErrorCode.ERR_WRITE_PROTECTED;
            }
            else if (queryResult.Response.StatusCode.Code == (int)CommErrorCode.ERR_ACCESS_RESTRICTED)
            {
                status = new StatusCode(queryResult.Response.StatusCode.Code);
                status.Classification = "Error";
                status.Message = "res_access_restricted";
                status.SpecErrorCode = (int)CommErrorCode.ERR_ACCESS_RESTRICTED;
            }
            else if (_Tag.CommandStatus.TryGetValue(queryResult.Response.StatusCode.Code, out errorDefinition))
            {
                status = new StatusCode(errorDefinition);
                // A table entry whose classification is not "Error" (for example a warning) is
                // reported with the Good code, so callers see success while Classification and
                // Message keep the detail.
                if (status.Classification != "Error") 
                {
                    status.Code = (int)StandardStatusValue.Good;
                }
            }
            else
            {
                status = new StatusCode(queryResult.Response.StatusCode.Code);
            }

            // A reply without data still returns the mapped status, but counts as a communication
            // failure.
            if (queryResult.Response == null || queryResult.Response.Data == null)
            {
                _HartSource.SetCommunicationStatus(1);
                return status;
            }

            // A decoding failure overrides the mapped status with Bad, yet communication status
            // becomes 0 because a reply did arrive.
            if (this.Unpack(queryResult.Response.Data) == false)
            {
                status = StatusCode.Bad;
            }

            _HartSource.SetCommunicationStatus(0);

            return status;
        }

       
        /// <summary>
        /// The frame payload starts with two status bytes, and each response parameter then takes
        /// its next Length bytes. For example, lengths 1 and 4 need at least 7 data bytes: the
        /// first is copied from index 2 and the second from 3 to 6. On a short buffer it returns
        /// false, with the parameters before that point already unpacked.
        /// </summary>
        public virtual bool Unpack(byte[] commandBuffer)
        {
            // Throws for a null or empty buffer before any decoding.
            Guard.CollectionNotNullOrEmpty(commandBuffer, "commandBuffer");

            bool successful = false;
            HartFrame frame = new HartFrame();

            frame.Unpack(commandBuffer);

            byte[] data = frame.Data;

            // Without response parameters there is nothing to fill, so it reports failure without
            // touching the configuration.
            if (_Response == null || _Response.Parameters == null)
                return successful;

            int offset = 2; //command buffer has response bytes headed for first byte of data.  This is the offset into the real data

            if (data == null || data.Length < 2)
                return successful;

            // A bad communication byte is only logged; decoding still continues and the result is
            // unaffected.
            if (!IsResponseStatusGood(data[0]))  // data[0] is communication Error set by the device
            {
                Log.Error("Bad Response Code : " + data[0]);

                Console.WriteLine("Bad Response Code : " + data[0]);
            }

            // The DeviceFaultStatus item, when configured, mirrors bit 7 (mask 128) of the second
            // status byte: 0xC0 gives "1" and 0x40 gives "0".
            VariableDefinition dataItem = _Configuration.GetDataItemDefinition("DeviceFaultStatus");
            if (dataItem != null)
            { 
                byte responseCode = data[1];  // data[1] is Response Code set by the device
                if ((responseCode & 128) == 128)
                {
                    dataItem.Value = "1";
                }
                else
                {
                    dataItem.Value = "0";
                }
            }
            byte[] parameterData;
            foreach (HartParameter parameter in _Response.Parameters)
            {
                parameterData = new byte[parameter.Length];

                // Checks that the remaining data covers this parameter before copying, so
                // Array.Copy never reads past the buffer.
                if (data.Length <
                        (parameter.Length + offset))  //bad length
                {
                    return successful;
                }

                Array.Copy(data, offset, parameterData, 0, parameter.Length);
                offset += parameter.Length;
                parameter.Unpack(parameterData);
            }

            return true;  //success !!
        }

        /// <summary>
        /// Works in two passes: first it sums the declared lengths to size the buffer, then it
        /// copies the first Length bytes of each packed parameter; if a parameter packs fewer bytes
        /// than its Length, Array.Copy throws ArgumentException.
        /// </summary>
        public virtual byte[] Pack()
        {
            int totalLen = 0;
            foreach (HartParameter parameter in _Request.Parameters)
            {
                totalLen += parameter.Length;
            }

            byte[] parameterData = new byte[totalLen];
            int offset = 0;
            foreach (HartParameter parameter in _Request.Parameters)
            {
                byte[] data = parameter.Pack();
                Array.Copy(data, 0, parameterData, offset, parameter.Length);
                offset += parameter.Length;
            }

            HartFrame frame = new HartFrame();
            // The cast keeps only the low 8 bits of Number in the default unchecked context, so
            // 256 becomes 0.
            frame.Command = (byte)_Number;
            frame.FrameType = _FrameType;

            if (_FrameType == HartFrameType.Short)  // short frame
            {
                frame.Delimiter = HartDelimiter.MasterToSlave;

                // A negative address leaves the frame's polling address at whatever HartFrame
                // defaults to.
                if (_HartSource.Address >= 0)
                {
                    frame.PollingAddress = (byte)_HartSource.Address;
                }
            }
            else  //if LongFrame
            {
                // Long frames are addressed by identity: the vendor code cast to a byte, and a
                // "HartDeviceID" identity entry converted with Convert.ToInt64, which throws
                // FormatException for non-numeric text.
                frame.Delimiter = HartDelimiter.MasterToSlaveLong;
                if (_HartSource.Identity != null)
                {
                    frame.ManufactureID =
                         (byte)_HartSource.Identity.VendorCode;

                    string strHartDeviceID = null;
                    if (_HartSource.Identity.TryGetValue("HartDeviceID", out strHartDeviceID))
                    {
                        if (strHartDeviceID != null)
                            frame.DeviceID = Convert.ToInt64(strHartDeviceID);   // uniqe ID repalces HartDeviceTypeCode in spec 7.0
                    }
                }                
            }
            // The master type is set on the frame and also passed to Pack.
            frame.MasterType = _HartDataSource.MasterType;
            frame.Data = parameterData;

            return frame.Pack(_HartDataSource.MasterType);
        }

        /// <summary>
        /// Treats ERR_NONE and ERR_INVALID_SELECTION as acceptable; every other code counts as bad.
        /// </summary>
        protected bool IsResponseStatusGood(byte response)
        {
            Guard.ArgumentNotNull(response, "response");

            bool goodResponse = false;

            if ((CommErrorCode.ERR_NONE == response) ||
                 (CommErrorCode.ERR_INVALID_SELECTION == response))
                goodResponse = true;

            return goodResponse;
        }


        #endregion

        #region Read Interface
        /// <summary>
        /// Read a value from the device.
        /// </summary>
        /// <param name="context">The context of the request.</param>
        /// <param name="itemsToRead">A list of items to read from the device.</param>
        /// <returns>A collection of values read from the device.</returns>
        public virtual SOLRELIO.Common.StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Subclasses that support reading override this list form; the single-item overload
            // relies on it.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Wraps one item in a collection, calls the list form, and returns its first result and
        /// diagnostic, or null when a list is null or empty.
        /// </summary>
        public virtual StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.ArgumentNotNull(itemToRead, "itemToRead");

            StatusCode status = StatusCode.Good;
            resultValue = null;
            diagnosticInfo = null;

            ItemCollection items = new ItemCollection();
            items.Add(itemToRead);
            ItemValueResultCollection resultValues = null;
            DiagnosticInfoCollection diagnosticInfos = null;

            status = this.Read(context, items, out resultValues, out diagnosticInfos);

            if (resultValues != null && resultValues.Count > 0)
                resultValue = resultValues[0];
            if (diagnosticInfos != null && diagnosticInfos.Count > 0)
                diagnosticInfo = diagnosticInfos[0];

            return status;
        }

        #endregion

        #region Write Interface
        /// <summary>
        /// Write values to the device.
        /// </summary>
        /// <param name="context">The context of the request.</param>
        /// <param name="itemsToWrite">A list of items to write to the device.</param>
        /// <returns>The results of the write.</returns>
        public virtual SOLRELIO.Common.StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Write a value to the device.
        /// </summary>
        /// <param name="context">The context of the request.</param>
        /// <param name="itemToWrite">item value to be written</param>
        /// <param name="result">the result of the write to the item</param>
        /// <param name="diagnosticInfo">any diagnostic data associated with the write</param>
        /// <returns>status</returns>
        public virtual SOLRELIO.Common.StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Mirrors the single-item Read: wraps the value, delegates to the list form, and
            // unwraps the first entries or null.
            ItemValueCollection items = new ItemValueCollection();
            items.Add(itemToWrite);
            ItemResultCollection results = null;
            DiagnosticInfoCollection diagnosticInfos = null;

            StatusCode status = this.Write(context, items, out results, out diagnosticInfos);

            result = (results != null && results.Count > 0) ? results[0] : null;
            diagnosticInfo = (diagnosticInfos != null && diagnosticInfos.Count > 0) ? diagnosticInfos[0] : null;
            return status;
        }
        #endregion


    }
        
}
