/*
 * Turns requested item names into device register reads and then turns the returned raw bytes into
 * host values. GetReadCommandParameters maps each item to a ModbusItem, with duplicates removed,
 * for the caller to read from the device. The caller then hands the raw results to SetReadResult,
 * and this must happen before Read. Read matches each requested item by tag name against those
 * stored results. It converts the bytes with the converter that the data source returns for the
 * tag's converter name, and returns one value and one diagnostic per item plus an overall status.
 */
using System;
using System.IO;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;
using DataItemValueResult = SOLRELIO.Data.ItemValueResult;
using DataItemValueResultCollection = SOLRELIO.Data.ItemValueResultCollection;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// This class contain Read Operation
    /// </summary>
    public class ReadCommand : IReadCommand
    {
        #region Protected Data members
        
        /// <summary>
        /// Data source object
        /// </summary>
        protected IModbusDataSource _DataSource;

        /// <summary>
        /// Contains Read Command parameters(modbus data items)
        /// </summary>
        protected ModbusItemCollection _ReadCommandParameters;
        
        protected DiagnosticInfoCollection _ReadDiagInfoCollection;
        
        /// <summary>
        /// Holds the raw device results stored by SetReadResult and stays null until that is
        /// called. Read looks items up in it by tag name.
        /// </summary>
        protected ModbusItemValueResultCollection _modbusItemResultCollection;
        
        #endregion

        #region Constructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadCommand"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public ReadCommand(IModbusDataSource dataSource)
        {
            _DataSource = dataSource;
            // The collection is created once and reused: each GetReadCommandParameters call clears
            // and refills it and returns this same instance.
            _ReadCommandParameters = new ModbusItemCollection();
        }

        #endregion

        #region IReadCommand Implementations

        public virtual ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            _ReadCommandParameters.Clear();
            foreach (Item item in itemsToRead)
            {

                try
                {
                    // A failed lookup or item construction for one item is logged below and
                    // skipped; the remaining items are still processed.
                    ModbusCommandDefinition tag = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name);

                    ModbusItem modbusItem = new ModbusItem(tag);

                    //Add this item to Read Collection
                    if (_ReadCommandParameters.Find(p => (p.Tag == modbusItem.Tag)) == null)
                    {
                        // Items that share a tag produce a single entry, so a repeated name in
                        // itemsToRead is read from the device only once.
                        _ReadCommandParameters.Add(modbusItem);
                    }

                }
                catch (ConfigurationException confEx)
                {
                    Log.Error("Error while Configuring in GetReadCommandParameters", confEx);
                }
                catch (Exception ex)
                {
                    Log.Error("Excpetion Captured in GetReadCommandParameters", ex);
                }
            }
            return _ReadCommandParameters;
        }
             
        /// <summary>
        /// This must be called before either Read overload, which match requested items against the
        /// results stored here.
        /// </summary>
        public void SetReadResult(ModbusItemValueResultCollection modbusResultcollection, DiagnosticInfoCollection readDiagInfoCollection)
        {
            _modbusItemResultCollection = modbusResultcollection;
            _ReadDiagInfoCollection = readDiagInfoCollection;
        }

        public virtual StatusCode Read(OperationContext context, Item itemToRead, out DataItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;
            DataItemValueResultCollection resultColl;
            DiagnosticInfoCollection diagnosticInfoColl;

            ItemCollection itemsToReadColl = new ItemCollection();
            itemsToReadColl.Add(itemToRead);

            // This call is virtual, so a subclass's collection Read, such as a logical-expression
            // evaluation, also serves single-item reads.
            statusCode = Read(context, itemsToReadColl, out resultColl, out diagnosticInfoColl);
            if (!StatusCode.IsGood(statusCode))
            {
                string message = string.Format("ReadCommand::Read: Read item {0} is failed ", itemToRead.Name);
                Log.Error(message);
            }
            // The collection Read adds exactly one value and one diagnostic per item, so index 0
            // belongs to itemToRead.
            result = resultColl.ElementAt(0);
            diagnosticInfo = diagnosticInfoColl.ElementAt(0);
            return statusCode;
            
        }

        /// <summary>
        /// Reads the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="values">The values.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        /// <returns></returns>
        public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out DataItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            //Set default status as good
            StatusCode overAllStatusCode = StatusCode.Good;
            
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new DataItemValueResultCollection();

            foreach (Item itemToRead in itemsToRead)
            {
                

                DataItemValueResult value = null;
                DiagnosticInfo diagInfo = new DiagnosticInfo();
                // Bad is the default so a diagnostic that is never updated reports failure.
                diagInfo.StatusCode = StatusCode.Bad;
                try 
                {                   
                    // Get the data item result collection
                    ModbusItemValueResultCollection modbusItemResultCollection = _modbusItemResultCollection;

                    // Get the specified item while reading from device
                    ModbusItemValueResult modbusValueResult = modbusItemResultCollection
                                                            .Where(MD => MD.Tag.Name == itemToRead.Name)
                                                            .FirstOrDefault();

                    // Get the Resulted item Fomated with ItemValueResult
                    value = GetItemValueResult(modbusValueResult);
                    
                    // Setting Diag Info status code with value.StatusCode
                    diagInfo.StatusCode = value.StatusCode;

                    // Only error statuses change the overall code, and when several items have
                    // errors the last item's code is returned.
                    if (StatusCode.IsError(value.StatusCode))
                    {
                        // Set the Over All Status Code
                        overAllStatusCode = value.StatusCode;                        
                    }   
                }
                catch (ConfigurationException confEx)
                {
                    // The exception's diagnostic replaces the default one, and the value becomes
                    // Bad under the requested name. The overall status is not changed in this
                    // branch.
                    diagInfo = confEx.DiagnosticInfo;
                    // Error during formatting. Setting the ResultItem Value as Bad
                    value = new DataItemValueResult { StatusCode = (StatusCode)StatusCode.Bad.Code, Name = itemToRead.Name };
                    Log.Error("Error while Configuring:", confEx);
                }
                finally 
                {
                    // One value and one diagnostic are added per item in input order, so indexes
                    // in both collections line up with itemsToRead.
                    values.Add(value);
                    diagnosticInfoCollection.Add(diagInfo);
                }
            }
            return overAllStatusCode;
        }

        /// <summary>
        /// The status is copied from the device result, with Bad when there is no result. A
        /// conversion happens only when the raw value is a byte array; any other value type leaves
        /// Value null.
        /// </summary>
        protected virtual DataItemValueResult GetItemValueResult(ModbusItemValueResult itemValueResult)
        {
            // An unknown item (null result) yields a Bad result with no value.
            DataItemValueResult temp = new DataItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = itemValueResult != null ? itemValueResult.Tag.Name : null,
                StatusCode = itemValueResult != null ? itemValueResult.StatusCode : StatusCode.Bad
            };
             DataItemValueResult result = temp ; 

            if (itemValueResult != null)
            {
                Byte[] value = itemValueResult.Value == null ? null : itemValueResult.Value as Byte[];
                result.Value = value == null ? null : GetHostValue(value, itemValueResult.Tag.DeviceToHostConverter);
            }
            return result;
        }

        #endregion

        #region Protected Methods
        
        /// <summary>
        /// Convert device value onto host type value
        /// </summary>
        /// <param name="data"></param>
        /// <param name="deviceToHostConverter"></param>
        /// <returns></returns>
        protected virtual object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            // The converter is chosen by the name configured on the tag; for example, the UInt16
            // converter given bytes 0x01, 0x02 produces 258.
            IDeviceToHostConverter converter = (IDeviceToHostConverter)_DataSource.GetDeviceToHostConvertor(deviceToHostConverter);
            ModbusItemValueResult dataItem = new ModbusItemValueResult();
            if (data != null)
            {
                MemoryStream ms = new MemoryStream(data);
                // The converter fills dataItem.Value through the ref parameter; the returned
                // object is just that value.
                converter.Convert(ms, ref dataItem);
            }

            return dataItem.Value;
        }

        #endregion
    }
}
