/*
 * Exposes device items as a data source. Its reads and writes are passed to a new DDCommand, built
 * over this object and its channel for each call. Initialize loads the DD configuration from
 * DDConfigurationPath and then registers this source with the channel. Each read and write
 * overload first builds one result entry per requested item and then merges the command's per-item
 * results in by name. Exceptions raised by the command are logged and returned as Bad instead of
 * being thrown.
 */
using System;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.Xml.XPath;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Configuration;
using SOLRELIO.Util;
using SOLRELIO.Network;

namespace SOLRELIO.DortaTro
{
    public class AMSDataSource : DataSource, IAMSDataSource, IDataSource
    {
        private string _DeviceTag = string.Empty;
        private DDConfiguration _DDConfiguration = null;
        /// <summary>
        /// Points back at this instance when built from a device tag; the other constructors leave
        /// it null.
        /// </summary>
        public DataSource _AMSDataSource = null ; 
        public AMSDataSource(IDPIApplication solrelioApplication) : base(solrelioApplication)
        {
            
        }

        public AMSDataSource(NamedProperties connectionProperties, IDPIApplication solrelioApplication) : base(connectionProperties, solrelioApplication)
        {
            
        }

        public AMSDataSource(string deviceTag)
        {
           
                // Communication status starts at 0; no application or connection properties are
                // passed to the base by this constructor.
                _CommunicationStatus = 0;
                _DeviceTag = deviceTag;
                _AMSDataSource = this;
                
        }

        public string ConfigurationPath
        { get; set; }

        public string DDConfigurationPath
        { get; set; }

        public DDConfiguration DDConfiguration
        {
            get { return _DDConfiguration; }
            set { _DDConfiguration = value; }
        }

        /// <summary>
        /// The DD configuration is loaded before the channel is stored and requested. If loading
        /// throws, the error is only logged, and the channel is neither stored nor requested.
        /// </summary>
        public void Initialize(IChannel channel)
        {
            try
            {
                _DDConfiguration = new DDConfiguration();
                _DDConfiguration._ConfigPath = DDConfigurationPath;
               _DDConfiguration.Initialize();
                _Channel = channel;
                _Channel.RequestChannel(this);                    
                
            }
            catch (Exception exception)
            {
                Log.Error("Could not load configuration files ",exception);
                
            }
        }
       
        /// <summary>
        /// Every slot starts as InvalidItem, so items the command does not return report
        /// InvalidItem. Returned values go to the index of their name. If the command's own status
        /// is not Good, it replaces each returned value's status. The method returns the last bad
        /// item status seen, else the command status. Example: command Good, item A Good and item B
        /// Bad, so B's status is returned.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            int newValues = 0;
            StatusCode statusCode = StatusCode.Good;
            values = new ItemValueResult[itemsToRead.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];
            try
            {
                foreach (Item item in itemsToRead)
                {
                    ItemValueResult itemResult = new ItemValueResult(new ItemIdentifier(item.Name));
                    itemResult.StatusCode = DataSourceDiagnosticCodes.InvalidItem;
                    int index = itemsToRead.IndexOf(item);
                    if (index < itemsToRead.Count)
                    {
                        values[index] = itemResult;
                    }

                }
                // A new DDCommand is built for each call over this data source and its channel.
                DDCommand ddCommand = new DDCommand(this, _Channel);
               
                {
                    ItemValueResultCollection tempValues ;
                    DiagnosticInfoCollection diagnosticInfo= null;
                    statusCode = ddCommand.Read(context, itemsToRead, out tempValues, out diagnosticInfo);
                    // Saved because statusCode is overwritten below by bad item statuses, while
                    // the per-value override needs the command's own result.
                    StatusCode readStatus = statusCode;
                    if (tempValues != null)
                    {
                        foreach (ItemValueResult value in tempValues)
                        {
                            // A bad item status is kept in statusCode, which Read returns.
                            if (!StatusCode.IsGood(value.StatusCode))
                            {
                                statusCode = value.StatusCode;
                                Log.Error("Error while reading the item" + value.Name + " Status : " + value.StatusCode);
                            }
                            // Returned values are placed by name, not by object.
                            int index = itemsToRead.IndexOf(value.Name);
                            if (index < values.Length)
                            {
                                newValues++;
                                values[index] = value;
                                // Set the Status Code Explicity if the value returned by the read Operation is not Good.
                                // This is because the Read Operation tries to get multiple Register Values and assign one combined Value.
                                if (!StatusCode.IsGood(readStatus))
                                    values[index].StatusCode = readStatus;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {

                // Only the inner exception is logged here; the collection overload logs the whole
                // exception.
                Log.Error("Read Error" + exception.InnerException);
                statusCode = StatusCode.Bad;
            }
            return statusCode;
        }
		
/// <summary>
/// Collection form of Read. The values and their status are copied into the pre-built results;
/// the returned status is the command's, or a bad status of a returned item.
/// </summary>
public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            // Placeholders carry no status of their own; only names the command returns get a
            // value and status copied in.
            StatusCode statusCode = StatusCode.Good;
            diagnosticInfo = null;
            values = new ItemValueResultCollection();

            int newValues = 0;
            try
            {
                foreach (Item item in itemsToRead)
                {
                    ItemValueResult itemResult = new ItemValueResult(new ItemIdentifier(item.Name));
                    values.Add(itemResult);
                }

                {
                    DDCommand ddCommand = new DDCommand(this, _Channel);
                    ItemValueResultCollection tempValues;
                   
                    if (ddCommand != null)
                    {
                        statusCode = ddCommand.Read(context, itemsToRead, out tempValues, out diagnosticInfo);
                        if (tempValues != null)
                        {
                            foreach (ItemValueResult value in tempValues)
                            {
                                // A bad item status is kept in statusCode, which Read returns.
                                if (!StatusCode.IsGood(value.StatusCode))
                                {
                                    statusCode = value.StatusCode;
                                    Log.Error("Error while reading the item" + value.Name);
                                }
                                // Values whose names were not requested are skipped.
                                if (values.Contains(value.Name))
                                {
                                    newValues++;
                                    // The placeholder is updated in place, so the returned
                                    // collection keeps the request order.
                                    ItemValueResult newValue = values[value.Name];
                                    newValue.Value = value.Value;
                                    newValue.StatusCode = value.StatusCode;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {

                Log.Error("Read Error" + exception);
                statusCode = StatusCode.Bad;
            }
            return statusCode;
        }

        /// <summary>
        /// All results start as InvalidItem. If the command's status is not Good, the method
        /// returns at once and every result stays InvalidItem. Otherwise per-item statuses are
        /// copied in by name, and then the final loop sets every result to the overall status. So
        /// on success every result ends Good, and after an exception every result ends Bad.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode statusCode = StatusCode.Good;
            diagnosticInfo = null;

            results = new ItemResultCollection();

            foreach (ItemValue itemValue in itemsToWrite)
            {
                ItemResult result = new ItemResult();
                result.Name = itemValue.Name;
                result.StatusCode = DataSourceDiagnosticCodes.InvalidItem;
                results.Add(result);
            }

            {
                {
                    {

                        try
                        {
                            DDCommand ddCommand = new DDCommand(this, _Channel);
                            if (ddCommand != null)
                            {
                                ItemResultCollection tempResult = null;
                                // The diagnostic collection from the command is passed straight
                                // back to the caller.
                                statusCode = ddCommand.Write(context, itemsToWrite, out tempResult, out diagnosticInfo);
                                if (!StatusCode.IsGood(statusCode))
                                {
                                    return statusCode;

                                }
                                // Process the Results to set the Approrpiate Status Codes
                                if (tempResult != null)
                                {
                                    foreach (ItemResult itemResult in tempResult)
                                    {
                                        if (results.Contains(itemResult.Name))
                                        {
                                            ItemResult result = results[itemResult.Name];
                                            result.StatusCode = itemResult.StatusCode;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.Error("Write Error " + exception);
                            statusCode = StatusCode.Bad;

                        }
                        foreach (ItemResult result in results)
                        {
                            //Each OPC Item can have multiple ItemResults attached to it. AMS merges
                            // all of these individual errors to one error and spits out a overall 
                            // error code. Since we can have multiple Here, I needed to add another loop
                            // to make sure that we assign this value to all the list of results that
                            // we are sending back.
                            
                             result.StatusCode = statusCode.Code;

                        }


                        return statusCode;
                    }
                }
            }

            
        }

        /// <summary>
        /// The caller owns and sizes the results array; an item whose position is past the array's
        /// end gets no entry. Statuses are copied back by matching each returned name to its
        /// position in itemsToWrite. Unlike the collection overload, per-item statuses are kept and
        /// not replaced by the overall status.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode statusCode = StatusCode.Good;
            foreach (ItemValue itemValue in itemsToWrite)
            {
                // The item's position in itemsToWrite decides which slot it fills.
                int index = (int)itemsToWrite.IndexOf(itemValue);
                if (index < results.Length)
                {
                    ItemResult result = new ItemResult();
                    result.Name = itemValue.Name;
                    result.StatusCode = DataSourceDiagnosticCodes.InvalidItem;
                    results[index] = result;
                }
            }

            {
                {
                    {
                        ItemResultCollection tempResults = null;
                        //Initialize to null
                        DiagnosticInfoCollection diagnosticInfo = null;

                        try
                        {
                            DDCommand ddCommand = new DDCommand(this, _Channel);
                            statusCode = ddCommand.Write(context, itemsToWrite, out tempResults, out diagnosticInfo);
                            if (tempResults != null)
                            {
                                // Process the Results to set the Approrpiate Status Codes
                                foreach (ItemResult itemResult in tempResults)
                                {
                                    if (itemsToWrite.Contains(itemResult.Name))
                                    {
                                        ItemValue itemValue = itemsToWrite[itemResult.Name];
                                        int index = itemsToWrite.IndexOf(itemValue);
                                        // A name whose item cannot be located by position, or
                                        // whose position is past the array's end, is dropped.
                                        if (index != -1 && index < results.Length)
                                        {
                                            ItemResult result = results[index];
                                            result.StatusCode = itemResult.StatusCode;
                                        }
                                    }
                                }
                                if (!StatusCode.IsGood(statusCode))
                                {
                                    return statusCode;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.Error("Write Error " + exception);
                            statusCode = StatusCode.Bad;

                        }
                        return statusCode;

                    }
                }
            }
        }
        /// <summary>
        /// The DD configuration is disposed only on explicit disposal and then set to null, so a
        /// second call skips it; the base is disposed in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_DDConfiguration != null)
                {
                    _DDConfiguration.Dispose();
                    _DDConfiguration = null;
                }
            }

            base.Dispose(disposing);
        }

        }
        
    }
