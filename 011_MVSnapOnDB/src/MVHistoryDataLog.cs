/*
 * Pulls meter verification results from a device and turns them into MVReport records, skipping
 * runs that are already stored. SyncData and SyncGen5Data read a sync variable group and parse it.
 * The parser is the Gen5 one (device type 8006 or the 5700 analog group) or the status-word one.
 * They then queue per-variable MVData in the report's PendingData, but only when the run number is
 * nonzero and no stored report has the same run number and start time. The Gen5 parser stores the
 * run's start time in a shared field that GetSyncTime and SyncGen5Data read afterwards, so it must
 * run first. SyncLiveData selects a data log entry, waits, and reads live variables, while
 * SyncLiveFFMVDataSetData stores up to four indexed data sets directly through the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.DortaTro;
using SOLRELIO.Client;
using SOLRELIO.Data;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO;
using System.Threading;
using System.Globalization;
using SOLRELIO.Network;



namespace MVSnapOnDB
{
	/// <summary>
	/// Binds one device and one context at construction; the public result fields and the start
	/// time field are overwritten by each sync call rather than returned.
	/// </summary>
	public class MVHistoryDataLog
	{
        /// <summary>
        /// Run number of the last synced report, taken from the report after each sync that reads
        /// its group; 0 when the run number is missing or unparsable.
        /// </summary>
        public int RunNumber;
        public string CPHartDeviceID;
        public string SensorSerialNo;        
        /// <summary>
        /// Feature flag read once in the constructor. When set, SyncLiveData selects a data log
        /// entry before reading, and SyncLiveFFMVDataSetData writes IndexCodeToRead and reads extra
        /// live variables on each pass.
        /// </summary>
        bool IsOnlineMV = false;
        bool Is8XX = false;
        /// <summary>
        /// Updated only when a sync finds a nonzero run number; otherwise it keeps the value from
        /// an earlier call.
        /// </summary>
        public bool IsReportExists;
        /// <summary>
        /// Stays 0 if the context lookup in the constructor throws.
        /// </summary>
        public  int  OnlineMaxRunNumber;

        SnapOnDevice _Device = null;

        IResourceProvider ResourceProvider = null;
        private AMSDeviceIdentity _Identity;
        /// <summary>
        /// Chooses Read instead of MsgRead for every device read in this class.
        /// </summary>
        bool _LoadfromScheduler = false;
        private MeterVerificationContext MeterVerificationContext;
        /// <summary>
        /// Start time of the run as parsed by GetOnLineGen5DeviceData; GetSyncTime() and
        /// SyncGen5Data read it after that parser has run, and it keeps its value between calls on
        /// the same instance.
        /// </summary>
        private int  _FCFVTimeInitiated=0;
        /// <summary>
        /// Fixed culture used when turning stored values into strings, so numbers are written with
        /// a period as decimal separator whatever the machine culture is.
        /// </summary>
        CultureInfo Info = new CultureInfo("en-US");
        
    
        /// <summary>
        /// The device must be a SnapOnDevice with an AMSDeviceIdentity, otherwise the casts give
        /// null and the following lines throw.
        /// </summary>
        public MVHistoryDataLog(MeterVerificationContext mvContext, IDevice device, bool LoadfromScheduler)
		{
            MeterVerificationContext = mvContext;
            _LoadfromScheduler = LoadfromScheduler;
            _Device = device as SnapOnDevice;
            _Identity = device.Identity as AMSDeviceIdentity;
            IsOnlineMV = _Device.IsFeatureEnabled("IsOnlineMV");
            ResourceProvider = device.ResourceProvider;
            CPHartDeviceID = _Identity.DeviceID;
            SensorSerialNo = _Identity.SensorSerialNumber;
           

            // A failed lookup is logged and swallowed, so construction still succeeds and
            // OnlineMaxRunNumber stays 0.
            try
            {                

                    OnlineMaxRunNumber = MeterVerificationContext.GetOnlineMaxRunNumber(CPHartDeviceID, SensorSerialNo); 
            }
            catch(Exception e)
            {
                    Log.Error("error while reading OnlineMaxRunNumber from database ",e);
            }

               
        }


        #region Data Log
        
		/// <summary>
		/// Writes the index variable that selects which data log entry the device exposes for the
		/// next read. An exception is logged and not rethrown, and the caller then gets the initial
		/// Good value.
		/// </summary>
		public StatusCode SetDataLogIndex(int index)
		{
            StatusCode sc = StatusCode.Good;
            
            try
            {
                SnapOnDevice dev = _Device;
                sc = dev.MsgWrite("FCFVDatalog_Index", index);
			}
            catch (Exception e)
            {
                Log.Error("unable to SetDataLogIndex",e);                   
            }
            return sc;
	
		}
        /// <summary>
        /// True only when a stored report for this device and sensor has both the given run number
        /// and a start time entry equal to initiateTime. Start times are found by ReportID among
        /// the FCFVDatalog_TimeInitiated entries the context returns and compared as decimal
        /// strings; for example a report with run 5 and stored value "1200" matches runNumber 5
        /// with initiateTime 1200. With no stored reports the result is false.
        /// </summary>
        public bool IsReprotExitst(string strCPHartDeviceID, string strSensorSerialNo,int runNumber,long initiateTime)
        {
            
            List<MVReport> list = MeterVerificationContext.GetCollection(strCPHartDeviceID, strSensorSerialNo);
            List<MVData> initiatedList = MeterVerificationContext.GetMVDataListForName("FCFVDatalog_TimeInitiated");
            MVData item = null;
            foreach (MVReport mvReport in list)
            {
                item = null;
                // Only the first start time entry per report is considered.
                if (initiatedList != null && initiatedList.Count > 0)
                    item = initiatedList.Where(I => I.ReportID == mvReport.ID).FirstOrDefault();

                if (item != null && item.Value == Convert.ToString(initiateTime))
                {

                    if (mvReport.RunNumber == runNumber && mvReport.RunNumber != null)                    
                        return true;
                    
                }
            }
            return false;
        }
        /// <summary>
        /// Treats unixTime as seconds since the Unix epoch and returns a UTC-kind value; 0 gives
        /// the epoch itself.
        /// </summary>
        internal DateTime FromUnixTime(long unixTime)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(unixTime);
        }
        /// <summary>
        /// Inverse of FromUnixTime, rounded to the nearest second. DateTime subtraction ignores
        /// Kind, so a local time such as DateTime.Now is counted as if it were UTC.
        /// </summary>
        internal long ToUnixTime(DateTime date)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return Convert.ToInt64((date- epoch).TotalSeconds);
        }
       

        /// <summary>
        /// Always uses the 5700 analog group and the Gen5 parser, whatever the device type. Returns
        /// a report with a fresh ID in every case; PendingData is filled only for a new, nonzero
        /// run, and after an exception the partly filled report is still returned.
        /// </summary>
        public MVReport SyncGen5Data()
        {
            DateTime time = DateTime.Now;
            MVReport report = new MVReport();
            report.ID = Guid.NewGuid().ToString();

			// A null group means the report is returned with only its ID set.
			ItemCollection itemsReadCollection = _Device.GetItemCollectionFromGroup("MV_5700Analog_SyncVars");


			if ( itemsReadCollection != null)
			{
			   
				try
				{					
                    List<MVData> dataList = GetOnLineGen5DeviceData(itemsReadCollection, ref report);
                    RunNumber = Convert.ToInt32(report.RunNumber);
                    // Must follow the parser call, which sets _FCFVTimeInitiated for this read; a
                    // missing or unparsable start time gives the epoch.
                    report.DateTime = FromUnixTime(_FCFVTimeInitiated);


                    // Run number 0 means no run was read or parsed, so there is no duplicate check
                    // and nothing is queued.
                    if (RunNumber != 0)
                    {
                        uint fcfvTimeInitiated = 0;

                        foreach (MVData d in dataList)
                        {
                            if (d.Name == "FCFVDatalog_TimeInitiated")
                            {
                                // The parser stored the time as an int string, so a negative value
                                // fails this parse and leaves 0.
                                UInt32.TryParse(d.Value, out fcfvTimeInitiated);
                                break;
                            }
                        }

                       
                        // The uint widens to long, so the string comparison inside sees the same
                        // decimal digits.
                        IsReportExists = IsReprotExitst(CPHartDeviceID, SensorSerialNo, RunNumber, fcfvTimeInitiated);

                        if (!IsReportExists)
                        {
                            //write to database.
                            report.SourceType = 0;
                            report.CPHartUniqueID = CPHartDeviceID;
                            report.SensorSerialNumber = SensorSerialNo;
                            // Each value is tagged with the new report ID and, when the device has
                            // a definition for its name, converted to that definition's native
                            // type and formatted with the en-US culture; names with no definition
                            // keep their string.
                            foreach (MVData d in dataList)
                            {
                                d.ReportID = report.ID;
                                VariableDefinition varDefinition = _Device.GetVariableDefinition(d.Name);
                                if(varDefinition != null)
                                {
                                    object value;
                                    SystemLanguageConvertor.ConvertValueToNativeType(varDefinition.DataType, d.Value, out value);
                                    d.Value = Convert.ToString(value, Info);
                                }
                                else
                                    d.Value = (d.Value == null) ? null : Convert.ToString(d.Value);

                                report.PendingData.Add(d);
                                
                            }
                           
                        }
                    }

				}
				catch (Exception e)
				{
					Log.Error("Exception at SyncData", e);
				}
			}

            return report;
        }
        /// <summary>
        /// Picks group and parser by device type: 8006 uses the Gen5 parser on the 5700 analog
        /// group, all others use the status-word parser on MVSyncVars. The duplicate rule and
        /// return behaviour match SyncGen5Data.
        /// </summary>
        public MVReport SyncData()
        {                    
            MVReport report = new MVReport();
            report.ID = Guid.NewGuid().ToString();
            
            ItemCollection itemsReadCollection =null;
            if (_Device.Identity.DeviceTypeCode != 8006)
            {
                itemsReadCollection = _Device.GetItemCollectionFromGroup("MVSyncVars");
            }
            else
            {
                itemsReadCollection = _Device.GetItemCollectionFromGroup("MV_5700Analog_SyncVars");
            }

			if ( itemsReadCollection != null)
			{   
				try
				{
                    List<MVData> dataList= null;
                    if (_Device.Identity.DeviceTypeCode == 8006)
                    {
                        dataList= GetOnLineGen5DeviceData(itemsReadCollection, ref report);
                    }
                    else
                    {
                        dataList = GetOnLineDeviceData(itemsReadCollection, ref report);
                        // GetSyncTime() reads _FCFVTimeInitiated, which only the Gen5 parser sets,
                        // so here it uses whatever value the field already holds, and 0 gives the
                        // current time. A start time entry found below replaces this value.
                        report.DateTime = GetSyncTime();
                    }

                    RunNumber = Convert.ToInt32(report.RunNumber);
                   
                    // For 8006 devices DateTime stays unset unless a start time entry is found
                    // below.
                    if (RunNumber != 0)
                    {
                        uint fcfvTimeInitiated=0;
                        // Unlike SyncGen5Data this loop does not break, so if several start time
                        // entries exist the last one sets both DateTime and the value checked for
                        // duplicates.
                        foreach (MVData d in dataList)
                        {
                            if (d.Name == "FCFVDatalog_TimeInitiated")
                            {
                                UInt32.TryParse(d.Value, out fcfvTimeInitiated);
                                // Converts the device start time into wall-clock time. 8006 devices
                                // give a Unix start time; others use the power-on counter.
                                report.DateTime = (_Device.Identity.DeviceTypeCode == 8006) ? FromUnixTime(fcfvTimeInitiated) : GetSyncTime(fcfvTimeInitiated);
                            }
                        }

                        IsReportExists = IsReprotExitst(CPHartDeviceID, SensorSerialNo, RunNumber, fcfvTimeInitiated);

                        if (!IsReportExists)
                        {
                            //write to database.
                            report.SourceType = 0;                          
                            
                            report.CPHartUniqueID = CPHartDeviceID;
                            report.SensorSerialNumber = SensorSerialNo;
                            foreach (MVData d in dataList)
                            {
                                d.ReportID = report.ID;
                                VariableDefinition varDefinition = _Device.GetVariableDefinition(d.Name);
                                if (varDefinition != null)
                                {
                                    object value;
                                    SystemLanguageConvertor.ConvertValueToNativeType(varDefinition.DataType, d.Value, out value);
                                    d.Value = Convert.ToString(value, Info);
                                }
                                else
                                    d.Value = (d.Value == null) ? null : Convert.ToString(d.Value);

                                report.PendingData.Add(d);

                            }

                        }
                    }

				}
				catch (Exception e)
				{
					Log.Error("Exception at SyncData", e);
				}
			}

            return report;
        }

        /// <summary>
        /// Estimates the wall-clock start from the device power-on counter. The counter minus the
        /// start time is the elapsed seconds, which are subtracted from now; for example a counter
        /// of 5000 and a start of 3200 give 1800, so the result is 1800 seconds before now. A start
        /// time of 0 returns the local current time.
        /// </summary>
        private DateTime GetSyncTime()
        {
            if (_FCFVTimeInitiated == 0)
                return DateTime.Now;

            long powerTime = _Device.ReadValue<long>("PowerOnTime_800CP");
            long currentTimeInUnix = ToUnixTime(DateTime.Now);
            long diff = powerTime - _FCFVTimeInitiated;
            return FromUnixTime(currentTimeInUnix - diff);
        }
        /// <summary>
        /// Same calculation, but the start time comes in as a parameter and the counter is read as
        /// uint.
        /// </summary>
        private DateTime GetSyncTime(uint fcfvTimeInitiated)
        {
            if (fcfvTimeInitiated == 0)
                return DateTime.Now;

            uint powerTime = _Device.ReadValue<uint>("PowerOnTime_800CP");
            long currentTimeInUnix = ToUnixTime(DateTime.Now);
            // The subtraction is done in long. If powerTime is less than fcfvTimeInitiated, the
            // result goes negative rather than wrapping to a large positive value.
            long diff = (long)powerTime - fcfvTimeInitiated;
            return FromUnixTime(currentTimeInUnix - diff);
        }
        /// <summary>
        /// Reads the sync group, turns it into MVData entries and writes RunNumber and Result into
        /// the report. If the read status is not Good the list is empty and the report is left
        /// unchanged. Values that fail to parse are recorded as "0", because TryParse leaves its
        /// out value at zero.
        /// </summary>
        private List<MVData> GetOnLineGen5DeviceData(ItemCollection itemsReadCollection, ref MVReport report)
        {
            List<MVData> list = new List<MVData>();
            ItemValueResultCollection results;
            DiagnosticInfoCollection diagnosticInfoCollection;

            StatusCode sc = StatusCode.Good;

            if (!_LoadfromScheduler)
            {

                sc = _Device.MsgRead(new SOLRELIO.Common.OperationContext(), itemsReadCollection, out results, out diagnosticInfoCollection);
            }
            else
            {
                sc = _Device.Read(new OperationContext(), itemsReadCollection, out results, out diagnosticInfoCollection);
            }

            if (sc == StatusCode.Good)
            {
                MVData d = null;
                // The renames must happen before the loop. The switch matches the short names, so
                // a variable left under its long name falls to default and is dropped.
                RenameCollectionItem(ref results, "FCFVDatalog_AbortCode", "AbortCode");
                RenameCollectionItem(ref results, "FCFVDatalog_StateAtAbort", "AbortStatus");
                RenameCollectionItem(ref results, "FCFVDatalog_MassLPO", "MassLPO");
                RenameCollectionItem(ref results, "FCFVDatalog_MassRPO", "MassRPO");
                RenameCollectionItem(ref results, "FCFVDatalog_Damping", "Damping");
                RenameCollectionItem(ref results, "FCFVDatalog_DriveCurrent", "DriveCurrent");
                RenameCollectionItem(ref results, "FCFVDatalog_DeltaT", "DeltaT");
                RenameCollectionItem(ref results, "FCFVDatalog_Temperature_dfp", "Temperature_dfp");
                RenameCollectionItem(ref results, "FCFVDatalog_Density_dfp", "Density_dfp");
                RenameCollectionItem(ref results, "FCFVDatalog_LPOAmplitude", "LPOAmplitude");
                RenameCollectionItem(ref results, "FCFVDatalog_RPOAmplitude", "RPOAmplitude");
                RenameCollectionItem(ref results, "FCFVDatalog_DriveFrequency", "DriveFrequency");
                RenameCollectionItem(ref results, "FCFVDatalog_SensorType", "SensorType");
                RenameCollectionItem(ref results, "FCFVDatalog_SensorSerialNumber", "SensorSerialNumber");
                RenameCollectionItem(ref results, "FCFVDatalog_StiffnessOutOfLimitsLPO", "StiffnessOutOfLimitsLPO");
                RenameCollectionItem(ref results, "FCFVDatalog_StiffnessOutOfLimitsRPO", "StiffnessOutOfLimitsRPO");

                // Out-of-limit flags kept to decide pass or fail after the loop.
                ushort stiffnessLPO = 0;
                ushort stiffnessRPO = 0;

                foreach (ItemValue value in results)
                {
                    switch (value.Name)
                    {
                        case "FCFVDatalog_RunNumber":
                            int runNumber = 0;
                            // The run number goes to the report only and is not added to the list;
                            // an unparsable value gives 0, which makes callers skip the run.
                            report.RunNumber = int.TryParse(Convert.ToString(value.Value), out runNumber)? runNumber: 0;
                            break;
                        case "FCFVDatalog_TimeInitiated":
                            int time = 0;
                            d = new MVData();
                            d.Name = value.Name;
                            // Parsed as int, so a value above int.MaxValue fails and records 0.
                            int.TryParse(Convert.ToString(value.Value), out time);
                            d.Value = time.ToString();
                            list.Add(d);

                            if (value.Name == "FCFVDatalog_TimeInitiated")
                                _FCFVTimeInitiated = time;
                            break;

						case "SensorSerialNumber":
							int number = 0;
							d = new MVData();
							d.Name = value.Name;
							int.TryParse(Convert.ToString(value.Value), out number);
							d.Value = number.ToString();
							list.Add(d);
							break;

                        case "AbortStatus":
                        case "AbortCode":
                        case "FCFVDatalog_Index":                            
                        case "StiffnessOutOfLimitsLPO":
                        case "StiffnessOutOfLimitsRPO":
                        case "SensorType":
                            ushort number1 = 0;
                            d = new MVData();
                            d.Name = value.Name;
                            ushort.TryParse(Convert.ToString(value.Value), out number1);
                            if (value.Name == "StiffnessOutOfLimitsLPO")
                                stiffnessLPO = number1;
                            if (value.Name == "StiffnessOutOfLimitsRPO")
                                stiffnessRPO = number1;
                            d.Value = number1.ToString();
                            list.Add(d);
                            break;   

                        case "FCFVDatalog_LPONormalizedData":
                        case "FCFVDatalog_RPONormalizedData":
                        case "MassLPO":
                        case "MassRPO":
                        case "Damping":
                        case "DriveCurrent":
                        case "DeltaT":
                        case "Temperature_dfp":
                        case "Density_dfp":
                        case "LPOAmplitude":
                        case "RPOAmplitude":
                        case "DriveFrequency":
                        case "FCFVDatalog_LPOExport":
                        case "FCFVDatalog_RPOExport":
                        case "FCFVDatalog_LPOConf":
                        case "FCFVDatalog_RPOConf":
                        case "FCFVDatalog_LPOFlex":
                        case "FCFVDatalog_RPOFlex":
                            // double.TryParse and ToString both use the current culture here.
                            double number2 = 0.0;
                            d = new MVData();
                            d.Name = value.Name;
                            double.TryParse(Convert.ToString(value.Value), out number2);
                            d.Value = number2.ToString();
                            list.Add(d);
                            break;
                        default: break;
                    }
                }
                // Either flag nonzero fails the run; for example LPO 0 and RPO 1 sum to 1 and set
                // Result false. The ushort sum is done in int, so it cannot wrap.
                if ((stiffnessLPO + stiffnessRPO) > 0)
                {
                    report.Result = false;
                }
                else
                {
                    report.Result = true;
                }
			}

			return list;
        }
       
        /// <summary>
        /// Renames an item by removing it under the old key and adding it back under the new name;
        /// returns false and changes nothing when the old name is absent.
        /// </summary>
        private bool RenameCollectionItem(ref ItemValueResultCollection resultCollection, string oldItemName, string newItemName)
        {            
            if(resultCollection.Contains(oldItemName))
            {
                ItemValueResult item = resultCollection[oldItemName];
                resultCollection.Remove(oldItemName);
                item.Name = newItemName;
                resultCollection.Add(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decodes the layout where one status word carries the pass flag, abort state and abort
        /// code. When the read is Good it always adds six entries in a fixed order, with null for
        /// most missing or unparsable values and "0" for the start time; otherwise the list is
        /// empty and the report is unchanged.
        /// </summary>
        private List<MVData> GetOnLineDeviceData(ItemCollection itemsReadCollection, ref MVReport report)
        {
            List<MVData> list = new List<MVData>();
            ItemValueResultCollection results;
            DiagnosticInfoCollection diagnosticInfoCollection;

            StatusCode sc = StatusCode.Good;

            if (!_LoadfromScheduler)
            {

                sc = _Device.MsgRead(new SOLRELIO.Common.OperationContext(), itemsReadCollection, out results, out diagnosticInfoCollection);
            }
            else
            {
                sc = _Device.Read(new OperationContext(), itemsReadCollection, out results, out diagnosticInfoCollection);
            }

            if (sc == StatusCode.Good)
            {                
                int runNumber;
                // A missing or unparsable run number gives 0.
                report.RunNumber = (results.Contains("FCFVDatalog_RunNumber")
                    && int.TryParse(Convert.ToString(results["FCFVDatalog_RunNumber"].Value), out runNumber)) ? runNumber : 0;
                
                // A missing or unparsable status leaves 0, so Result becomes true. For example
                // status 154 (binary 1001 1010) has bit 7 set, so Result is false; its abort state
                // is (154 >> 4) & 7 = 1 and its abort code is 154 & 0xF = 10.
                int status = 0;

                //Status
                MVData d = new MVData();
                d.Name = "FCFVDatalog_Status";
                d.Value = (results.Contains("FCFVDatalog_Status")
                    && int.TryParse(Convert.ToString(results["FCFVDatalog_Status"].Value), out status)) ? status.ToString() : null;

                list.Add(d);

                //Result
                //Check the 7th bit of Status value to know the result
                report.Result = ((status >> 7) & 1) != 0 ? false : true;

                //AbortStatus
                d = new MVData();
                d.Name = "AbortStatus";
                // The status is parsed again; null here means the entry is added with no value.
                object valueStatus = (results.Contains("FCFVDatalog_Status")
                   && int.TryParse(Convert.ToString(results["FCFVDatalog_Status"].Value), out status)) ? status.ToString() : null;

                if (valueStatus != null)
                {
                    // Bits 4 to 6 hold the abort state.
                    status >>= 4;
                    d.Value = ((status) & 7).ToString();
                }
                    

                list.Add(d);

                //TimeInitiated
                d = new MVData();
                d.Name = "FCFVDatalog_TimeInitiated";
                uint time;
                // Missing or unparsable gives 0; the cast to int and back leaves the bits of a
                // large value unchanged in an unchecked context.
                time = (uint)((results.Contains("FCFVDatalog_TimeInitiated")
                    && UInt32.TryParse(Convert.ToString(results["FCFVDatalog_TimeInitiated"].Value), out time)) ? (int)time : 0);

               
                d.Value = time.ToString();

                list.Add(d);

                //LPO
                d = new MVData();
                d.Name = "FCFVDatalog_LPONormalizedData";
                double value;
                d.Value = (results.Contains("FCFVDatalog_LPONormalizedData")
                    &&  double.TryParse(Convert.ToString(results["FCFVDatalog_LPONormalizedData"].Value), out value)) ? value.ToString() : null;

                list.Add(d);

                //RPO
                d = new MVData();
                d.Name = "FCFVDatalog_RPONormalizedData";
                double value1;
                d.Value = (results.Contains("FCFVDatalog_RPONormalizedData")
                    && double.TryParse(Convert.ToString(results["FCFVDatalog_RPONormalizedData"].Value), out value1)) ? value1.ToString() : null;

                list.Add(d);

                //Abort code
                d = new MVData();
                d.Name = "AbortCode";
                int code;
                // The low four bits of the status word hold the abort code.
                d.Value = (results.Contains("FCFVDatalog_Status")
                    && int.TryParse(Convert.ToString(results["FCFVDatalog_Status"].Value), out code)) ? (code & 0xF).ToString() : null;

                list.Add(d);
            }

            return list;
        }

        /// <summary>
        /// Reads up to four indexed data sets (0 to 3) and stores each value straight into the
        /// context under the given report's ID, not in PendingData. For online MV devices each pass
        /// first writes IndexCodeToRead, and a failed write stops the loop with earlier sets
        /// already stored. The read status is not checked; a missing item or null value throws on
        /// access, which is caught and logged and ends the remaining passes.
        /// </summary>
        public void SyncLiveFFMVDataSetData(MVReport report)
        {
            ItemValueResultCollection results = new ItemValueResultCollection();
            DiagnosticInfoCollection diagnosticInfoCollection = new DiagnosticInfoCollection();
            StatusCode result = StatusCode.Good;
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    if (IsOnlineMV)
                    {
                       result =  _Device.Write("IndexCodeToRead", i);
                        if (!StatusCode.IsGood(result))
                            break;
                    }
                    string index = i.ToString();

                    ItemCollection itemsReadCollection = new ItemCollection();
                    // Per-set variables carry the index as a suffix, for example pass 2 reads
                    // StiffnessLPO_2 and MassRPO_2.
                    itemsReadCollection.Add(new Item("StiffnessLPO_" + index));
                    itemsReadCollection.Add(new Item("StiffnessRPO_" + index));
                    itemsReadCollection.Add(new Item("Damping_" + index));
                    itemsReadCollection.Add(new Item("MassLPO_" + index));
                    itemsReadCollection.Add(new Item("MassRPO_" + index));
                    
                    if (IsOnlineMV)
                    {
                        // These live variables have no suffix; their value at this pass is stored
                        // under a suffixed name below.
                        itemsReadCollection.Add(new Item("DriveFrequency"));
                        itemsReadCollection.Add(new Item("LPOFilter"));
                        itemsReadCollection.Add(new Item("RPOFilter"));
                        itemsReadCollection.Add(new Item("Drive_Current"));
                        itemsReadCollection.Add(new Item("Delta_T"));
                        itemsReadCollection.Add(new Item("Temperature_dfp"));
                        itemsReadCollection.Add(new Item("Density_dfp"));
                    }

                    if (!_LoadfromScheduler)
                    {

                        result= _Device.MsgRead(new SOLRELIO.Common.OperationContext(), itemsReadCollection, out results, out diagnosticInfoCollection);
                    }
                    else
                    {
                        result=_Device.Read(new OperationContext(), itemsReadCollection, out results, out diagnosticInfoCollection);
                    }

                    AddMVData("StiffnessLPO_" + index, results["StiffnessLPO_" + index].Value.ToString(), report.ID);
                    AddMVData("StiffnessRPO_" + index, results["StiffnessRPO_" + index].Value.ToString(), report.ID);
                    AddMVData("Damping_" + index, results["Damping_" + index].Value.ToString(), report.ID);
                    AddMVData("MassLPO_" + index, results["MassLPO_" + index].Value.ToString(), report.ID);
                    AddMVData("MassRPO_" + index, results["MassRPO_" + index].Value.ToString(), report.ID);
                    if (IsOnlineMV)
                    {
                        // Index 1 stores no live variables; on the other passes, for example pass
                        // 2, DriveFrequency is stored as DriveFrequency_2.
                        switch (i)
                        {
                            case 0:                                
                            case 2:                                
                            case 3:
                                AddMVData("DriveFrequency_" + index, results["DriveFrequency"].Value.ToString(), report.ID);
                                AddMVData("LPOFilter_" + index, results["LPOFilter"].Value.ToString(), report.ID);
                                AddMVData("RPOFilter_" + index, results["RPOFilter"].Value.ToString(), report.ID);
                                AddMVData("Drive_Current_" + index, results["Drive_Current"].Value.ToString(), report.ID);
                                AddMVData("Delta_T_" + index, results["Delta_T"].Value.ToString(), report.ID);
                                AddMVData("Temperature_dfp_" + index, results["Temperature_dfp"].Value.ToString(), report.ID);
                                AddMVData("Density_dfp_" + index, results["Density_dfp"].Value.ToString(), report.ID);
                                break;
                            default: break;
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to read MV Dataset Variables:" + e.ToString());
            }
        }

        /// <summary>
        /// Builds one MVData entry and adds it to the context at once. The value is already a
        /// string, so the culture argument leaves it as it is, and null stays null.
        /// </summary>
        public void AddMVData(string name, string value,string reportID)
        {
            MVData d = new MVData();
            d.Name = name;
            d.Value = (value == null) ? null : Convert.ToString(value, Info);
			d.ReportID = reportID;
            MeterVerificationContext.AddMVData(d);
        }

        /// <summary>
        /// Returns the live read results, or null when the group is missing or when the read is not
        /// Good and every value is null. For online MV devices it first selects a data log entry
        /// and blocks the calling thread before reading.
        /// </summary>
        public ItemValueResultCollection SyncLiveData()
        {

            if (IsOnlineMV)
            {


                // Non-8006 devices are pointed at entry 0 with a 16 second wait; 8006 devices are
                // pointed at the index they report as their last run, with a 3 second wait.
                // SetDataLogIndex swallows failures, so the read happens either way.
                if (_Device.Identity.DeviceTypeCode != 8006)
                {
                    SetDataLogIndex(0);
                    Thread.Sleep(16000);
                }
                else
                {
                    int LastMVRunIndexNumber = _Device.ReadValue<int>("LastMVRunIndexNumber");                    
                    SetDataLogIndex(LastMVRunIndexNumber);                    
                    Thread.Sleep(3000);
                }

            }
            ItemCollection itemsReadCollection = null;
            if (_Device.Identity.DeviceTypeCode == 8006)
            {
                itemsReadCollection = _Device.GetItemCollectionFromGroup("MV5700ReadVariables");
            }else
            {
                itemsReadCollection = _Device.GetItemCollectionFromGroup("MVReadVariables");
            }
			if (itemsReadCollection == null)
                return null;

            StatusCode result=StatusCode.Good;
            ItemValueResultCollection ValueResultCollection = new ItemValueResultCollection();
            DiagnosticInfoCollection diagnosticInfoCollection = new DiagnosticInfoCollection();
            if (!_LoadfromScheduler)
            {

                result = _Device.MsgRead(new SOLRELIO.Common.OperationContext(), itemsReadCollection, out ValueResultCollection, out diagnosticInfoCollection);
            }
            else
            {
                result = _Device.Read(new SOLRELIO.Common.OperationContext(), itemsReadCollection, out ValueResultCollection, out diagnosticInfoCollection);
            }


            // A non-Good status is still accepted when at least one item came back with a value.
            bool isValid = false;
            foreach (ItemValue i in ValueResultCollection)
            {
                if (i.Value != null)
                {
                    isValid = true;
                    break;
                }
            }
			if (StatusCode.IsGood(result) || isValid)
                return ValueResultCollection;
            else
                return null;

        }
        #endregion
    }
}
