/*
 * Stores and reads meter verification records (reports with their test info, device info, data
 * rows and scheduler history) in a SQLite database through one DbLinq context that the instance
 * opens on construction and holds until Dispose. The Add methods only queue inserts; nothing is
 * written until Save, AddReport or the two-argument GetReport submits the queued changes. Reports
 * are mostly found by the pair of unique device ID and sensor serial number, and the other record
 * types are linked to a report through its ID. Several report lookups also overwrite the shared
 * current report exposed by the Report property.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using DbLinq.Data.Linq;
using DbLinq.Sqlite;
using SOLRELIO;
using SOLRELIO.DortaTro;

namespace MVSnapOnDB
{
    /// <summary>
    /// One instance wraps one open database context, so queued inserts from the Add methods stay
    /// pending on that instance until a submit runs.
    /// </summary>
    public class MeterVerificationContext
    {
        #region Variable Declarations

        /// <summary>
        /// Read from the application settings; the constructor appends the data source to it, and a
        /// missing key gives null, which concatenation treats as empty.
        /// </summary>
        private readonly string _DBConnectionString = ConfigurationSettings.AppSettings["DBConnectionString"];
        /// <summary>
        /// Built once in the constructor and set to null by Dispose, after which no other method
        /// has a context to work on.
        /// </summary>
        private MVSnapOnDBContext _MVSnapOnDBContext;
        private MVReport _report;
        /// <summary>
        /// Holds the report last stored by AddReport or last found by GetReport or
        /// GetCustomerInfoReport, so reading it after one of those calls returns that result, which
        /// can be null.
        /// </summary>
        public MVReport Report
        {
            get { return _report; }
            set { _report = value; }
        }

        private MVTestInfo _testInfo;
        public MVTestInfo TestInfo
        {
            get { return _testInfo; }
            set { _testInfo = value; }
        }
        private MVDeviceInfo _deviceInfo;
        public MVDeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
            set { _deviceInfo = value; }
        }
        private MVData _data;
        public MVData Data
        {
            get { return _data; }
            set { _data = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Opens the context at once, so a bad path or connection string fails here rather than on
        /// the first query.
        /// </summary>
        public MeterVerificationContext()
        {
            // The database file always lies in the Database folder under the application path,
            // whatever the configured string contains.
            _DBConnectionString += "Data Source=" + SnapOnApplication.Path+"\\Database\\MVSnapOnDB.db;";
            _MVSnapOnDBContext = new MVSnapOnDBContext(new System.Data.SQLite.SQLiteConnection(_DBConnectionString));
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Queues the report and its pending data rows, submits them together, then reloads the
        /// stored report by ID into the current report; any failure, including one rethrown by
        /// Save, is logged and not passed on.
        /// </summary>
        public void AddReport(MVReport report)
        {
            try
            {
                _MVSnapOnDBContext.MVReport.InsertOnSubmit(report);
                // Data rows a sync read with the run are stored only together with their report.
                foreach (MVData data in report.PendingData)
                    _MVSnapOnDBContext.MVData.InsertOnSubmit(data);
                // Clearing the list after queueing keeps a second AddReport call on the same
                // report from queueing its rows again.
                report.PendingData.Clear();
                Save();
                // Single expects exactly one report with this ID after the submit; zero or several
                // rows throw and end up in the catch below.
                _report = _MVSnapOnDBContext.MVReport.Single(r => r.ID == report.ID);
            }
            catch (Exception ex)
            {
                Log.Error("Exception captured while saving report to DB", ex);
            }
        }

        /// <summary>
        /// Only queues the row; it reaches the database on the next submit from Save, AddReport or
        /// GetReport with two arguments.
        /// </summary>
        public void AddTestInfo(MVTestInfo testInfo)
        {
            try
            {

                _MVSnapOnDBContext.MVTestInfo.InsertOnSubmit(testInfo);
            }
            catch (Exception ex)
            {
                // Only the inner exception is passed to the log, so the message of the outer
                // exception is not recorded.
                Log.Debug("Error while adding Meterverification Test Info ", ex.InnerException);
            }
        }
        public void AddDeviceInfo(MVDeviceInfo deviceInfo)
        {
            try
            {

                _MVSnapOnDBContext.MVDeviceInfo.InsertOnSubmit(deviceInfo);
            }
            catch (Exception ex)
            {
                Log.Debug("Error while adding Meterverification Device Info ", ex.InnerException);
            }
        }
        /// <summary>
        /// Queues one scheduler history row for the next submit, like the other Add methods.
        /// </summary>
        public void AddMVSchedulerTaskStatusInfo(MVSchedulerHistory TaskStatusInfo)
        {
            try
            {
                _MVSnapOnDBContext.MVSchedulerHistory.InsertOnSubmit(TaskStatusInfo);
            }
            catch (Exception ex)
            {
                Log.Debug("Error while adding Meterverification Device Info ", ex.InnerException);
            }
        }
        /// <summary>
        /// Unlike the other Add methods this has no try block, so an exception from queueing
        /// reaches the caller.
        /// </summary>
        public void AddMVData(MVData data)
        {
            _MVSnapOnDBContext.MVData.InsertOnSubmit(data);
        }
        /// <summary>
        /// Returns the first data row linked to the report, or null when there is none or the query
        /// throws.
        /// </summary>
        public MVData GetMVData(MVReport report)
        {
            try
            {
                var MVreportdatal = (from d in _MVSnapOnDBContext.MVData
                                     where d.ReportID == report.ID
                                     select d).FirstOrDefault();
                return MVreportdatal;
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
            return null;
        }
        /// <summary>
        /// Takes the report ID as a string; an empty list means no rows matched, while null means
        /// the query failed.
        /// </summary>
        public List<MVData> GetMVDataListForReport(string report)
        {
            try
            {
                List<MVData> MVreportdatal = (from d in _MVSnapOnDBContext.MVData
                                              where d.ReportID == report
                                              select d).ToList();
                return MVreportdatal;
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
            return null;
        }

        /// <summary>
        /// Matches rows by item name across all reports, not only one report.
        /// </summary>
        public List<MVData> GetMVDataListForName(string name)
        {
            try
            {
                List<MVData> MVreportdatal = (from d in _MVSnapOnDBContext.MVData
                                              where d.Name == name
                                              select d).ToList();
                return MVreportdatal;
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
            return null;
        }


        /// <summary>
        /// Loads every device info row in the table; null is returned only when the query fails.
        /// </summary>
        public List<MVDeviceInfo> GetMVDeviceInfoList()
        {
            try
            {
                List<MVDeviceInfo> MVDeviceInfoList = (from d in _MVSnapOnDBContext.MVDeviceInfo
                                                       select d).ToList();

                return MVDeviceInfoList;
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
            return null;
        }

        public List<MVTestInfo> GetMVTestInfoList()
        {
            try
            {
                List<MVTestInfo> MVTestInfoList = (from d in _MVSnapOnDBContext.MVTestInfo
                                                   select d).ToList();

                return MVTestInfoList;
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
            return null;
        }


        /// <summary>
        /// Narrows the report's data rows to one item name; with several matches only the first is
        /// returned.
        /// </summary>
        public MVData GetMVData(MVReport report, string itemName)
        {
            try
            {
                var MVreportdatal = (from d in _MVSnapOnDBContext.MVData
                                     where d.ReportID == report.ID && d.Name == itemName
                                     select d).FirstOrDefault();
                return MVreportdatal;
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
            return null;
        }


        /// <summary>
        /// Has no try block, so a query error or a null report reaches the caller instead of giving
        /// null.
        /// </summary>
        public MVTestInfo GetTestInfo(MVReport report)
        {
            var MVTestInfoT = (from d in _MVSnapOnDBContext.MVTestInfo
                               where d.ReportID == report.ID
                               select d).FirstOrDefault();
            return MVTestInfoT;
        }

        public MVDeviceInfo GetDeviceInfo(MVReport report)
        {
            try
            {
                var MVreportdata = (from d in _MVSnapOnDBContext.MVDeviceInfo
                                    where d.ReportID == report.ID
                                    select d).FirstOrDefault();

                return MVreportdata;
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured GetDeviceInfo method", ex);
            }
            return null;
        }

        /*This method checks if reports share the same unique ID, sensor serial number and run number; duplicates with the same date, hour and minute
         *  are deleted so that only one record is kept for that time.
         *  This may happen some times since run numbers are assigned on the fly during the test execution.
         * */
        public void DuplicateMVReportDeleteonExist(MVReport report)
        {
            try
            {
                // Collects every stored report with the same device ID, sensor serial number and
                // run number as the given report.
                List<MVReport> ReportList = (from p in _MVSnapOnDBContext.MVReport
                                             where p.CPHartUniqueID == report.CPHartUniqueID && p.SensorSerialNumber == report.SensorSerialNumber && p.RunNumber == report.RunNumber
                                             select p).ToList();
                // With one match or none there is nothing to remove.
                if (ReportList.Count > 1)
                {
                    int i = 0;
                    foreach (MVReport iReport in ReportList)
                    {
                        i = i + 1;
                        // The counter skips the first report in the list, so at least that one is
                        // kept even when it matches the given time.
                        if (i != 1)
                        {
                            if (iReport != null)
                            {
                                int hour1 = Convert.ToDateTime(iReport.DateTime).Hour;
                                int hour2 = Convert.ToDateTime(report.DateTime).Hour;
                                int min1 = Convert.ToDateTime(iReport.DateTime).Minute;
                                int min2 = Convert.ToDateTime(report.DateTime).Minute;
                                // Date, hour and minute are compared, so a row from another day
                                // at the same clock minute does not match. Example: 10:42 on one
                                // day and 10:42 on the next are treated as different times.
                                if (hour1 == hour2 && min1 == min2 && Convert.ToDateTime(iReport.DateTime).Date == Convert.ToDateTime(report.DateTime).Date)
                                {
                                    // Each delete is submitted at once, which also writes any
                                    // other changes queued on the context at that moment.
                                    _MVSnapOnDBContext.MVReport.DeleteOnSubmit(iReport);
                                    _MVSnapOnDBContext.SubmitChanges();
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured in DuplicateMVReportDeleteonExist", ex);
            }
        }
        /// <summary>
        /// Reports whether at least one report exists for the device and sensor pair; a failing
        /// query also gives false.
        /// </summary>
        public bool ISMVDataExist(string CPHartDeviceID, string sensorSerialNumber)
        {
            bool MVreportdata = false;
            try
            {
                var ReportList = (from p in _MVSnapOnDBContext.MVReport
                                  where p.CPHartUniqueID == CPHartDeviceID && p.SensorSerialNumber == sensorSerialNumber
                                  select p).ToList();
                if (ReportList != null && ReportList.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return MVreportdata;
        }
        /// <summary>
        /// Returns null both when the table is empty and when the query fails, never an empty list.
        /// </summary>
        public List<MVReport> GetAllMVReports()
        {
            try
            {
                List<MVReport> ReportList = (from p in _MVSnapOnDBContext.MVReport
                                             select p).ToList();
                if (ReportList != null && ReportList.Count > 0)
                {
                    return ReportList;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured in GetAllMVReports", ex);
                return null;
            }
            return null;
        }
        /// <summary>
        /// Like GetAllMVReports, gives null for an empty table as well as for a failed query.
        /// </summary>
        public List<MVSchedulerHistory> GetAllMVSchedulerHistory()
        {
            try
            {
                List<MVSchedulerHistory> MVSchdListHistory = (from p in _MVSnapOnDBContext.MVSchedulerHistory
                                                              select p).ToList();
                if (MVSchdListHistory != null && MVSchdListHistory.Count > 0)
                {
                    return MVSchdListHistory;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured in GetAllMVSchedulerHistory method", ex);
                return null;
            }
            return null;
        }
        /// <summary>
        /// This method returns MVReport from the DB by looking up uniqueID , serialnumber and , run number.
        /// </summary>
        public MVReport GetReport(string CPHartDeviceID, string sensorSerialNumber, int runNumber)
        {
            try
            {
                // Also stores the result, or null when nothing matches, as the current report; on
                // an exception the current report is left unchanged.
                _report = (from r in _MVSnapOnDBContext.MVReport
                           where r.CPHartUniqueID == CPHartDeviceID && r.SensorSerialNumber == sensorSerialNumber && r.RunNumber == runNumber
                           select r).FirstOrDefault();
                return _report;
            }
            catch (Exception ex)
            {
                Log.Error("Error while retrieving report", ex);
                return null;
            }
        }
        /// <summary>
        /// This method returns MVReport from the DB by looking up date time and AMS tag.
        /// </summary>
        public MVReport GetReport(DateTime datetime, string AMSTag)
        {
            try
            {
                // Matches the stored date time exactly, so a value that differs by any fraction
                // finds nothing.
                _report = (from r in _MVSnapOnDBContext.MVReport
                           where r.DateTime == datetime && r.AMSTag == AMSTag
                           select r).FirstOrDefault();
                return _report;
            }
            catch (Exception ex)
            {
                Log.Error("Error while retrieving report", ex);
                return null;
            }
        }

        /// <summary>
        ///  This method returns the last customer info MVReport from the DB after sorting by run number and then by date time descending.
        /// </summary>
        public MVReport GetCustomerInfoReport(string CPHartDeviceID, string sensorSerialNumber)
        {
            try
            {
                // Only reports with source type 2 count. Sorting is by run number ascending and
                // then date time descending, and Last picks the highest run number at its earliest
                // time; for rows (1, 09:00), (2, 11:00) and (2, 10:00) it returns run 2 at 10:00.
                // When nothing matches, the exception is logged and null is returned.
                _report = (from r in _MVSnapOnDBContext.MVReport
                           where r.CPHartUniqueID == CPHartDeviceID && r.SensorSerialNumber == sensorSerialNumber && r.SourceType == 2
                           orderby r.RunNumber, r.DateTime descending
                           select r).Last();
                return _report;
            }
            catch (Exception ex)
            {
                Log.Error("Error while retrieving report", ex);
                return null;
            }
        }

        /// <summary>
        /// This method saves pending changes and returns the first MVReport from the DB after sorting by run number and then by date time descending.
        /// </summary>
        public MVReport GetReport(string CPHartDeviceID, string sensorSerialNumber)
        {
            // Submitting first makes reports that are only queued visible to the query; there is
            // no try block, so a submit error reaches the caller.
            _MVSnapOnDBContext.SubmitChanges(System.Data.Linq.ConflictMode.ContinueOnConflict);
            // With the same ordering as GetCustomerInfoReport, FirstOrDefault picks the lowest run
            // number at its latest time; for rows (1, 09:00), (1, 12:00) and (2, 10:00) it returns
            // run 1 at 12:00.
            _report = (from r in _MVSnapOnDBContext.MVReport
                       where r.CPHartUniqueID == CPHartDeviceID && r.SensorSerialNumber == sensorSerialNumber
                       orderby r.RunNumber, r.DateTime descending
                       select r).FirstOrDefault();
            return _report;
        }
        /// <summary>
        /// Finds the newest report for the pair by date time and returns its data rows.
        /// </summary>
        public List<MVData> GetMVTestData(string cpHartDeviceID, string sensorSerialNumber)
        {
            try
            {
                var report = (from r in _MVSnapOnDBContext.MVReport
                              where r.CPHartUniqueID == cpHartDeviceID && r.SensorSerialNumber == sensorSerialNumber
                              orderby r.DateTime descending
                              select r).FirstOrDefault();
                // When no report matches, reading its ID throws, and the catch returns an empty
                // list; a failed inner query instead gives null.
                List<MVData> MVDataList = GetMVDataListForReport(report.ID);
                return MVDataList;
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
                return new List<MVData>();
            }
        }

        /// <summary>
        /// Newest by date time regardless of run number; null when the pair has no reports, with no
        /// exception handling.
        /// </summary>
        public MVReport GetLatestReport(string cpHartDeviceID, string sensorSerialNumber)
        {
            MVReport report = (from r in _MVSnapOnDBContext.MVReport
                               where r.CPHartUniqueID == cpHartDeviceID && r.SensorSerialNumber == sensorSerialNumber
                               orderby r.DateTime descending
                               select r).FirstOrDefault();
            return report;
        }

        /// <summary>
        /// Returns 0 when the pair has no reports, so a caller that adds one to it starts numbering
        /// at 1.
        /// </summary>
        public int GetOnlineMaxRunNumber(string CPHartDeviceID, string sensorSerialNumber)
        {
            List<MVReport> reportcollection = ( from r in _MVSnapOnDBContext.MVReport
                                                      where r.CPHartUniqueID == CPHartDeviceID && r.SensorSerialNumber == sensorSerialNumber
                                                      select r ).ToList<MVReport>();
            if (reportcollection == null || reportcollection.Count == 0)
                return 0;  
            // For stored run numbers 1, 3 and 2 this returns 3.
            int maxRunNumber = reportcollection.Max(p => Convert.ToInt32(p.RunNumber));
            return maxRunNumber;
        }

        public List<MVReport> GetReportCollection(string CPHartUniqueID, string sensorSerialNumber )
        {
           List<MVReport> reportcollection = ( from r in _MVSnapOnDBContext.MVReport
                                                      where r.CPHartUniqueID == CPHartUniqueID &&  r.SensorSerialNumber == sensorSerialNumber                                         
                                                      select r ).ToList<MVReport>();
           return reportcollection;
        }

        /// <summary>
        /// Applies no device or sensor filter, so it returns reports of every device up to and
        /// including the given run number.
        /// </summary>
        public List<MVReport> GetReportsFromRunNumber( int runNumber )
        {
            List<MVReport> reportcollection = (from r in _MVSnapOnDBContext.MVReport where r.RunNumber <= runNumber select r).ToList<MVReport>();
            return reportcollection;
        }
        
        /// <summary>
        /// Same filter as GetReportCollection, but the list is ordered by run number, highest
        /// first.
        /// </summary>
        public List<MVReport> GetCollection(string CPHartUniqueID, string sensorSerialNumber)
        {
            List<MVReport> reportcollection = ( from r in _MVSnapOnDBContext.MVReport
                                                      where r.CPHartUniqueID == CPHartUniqueID && r.SensorSerialNumber == sensorSerialNumber                                                       
                                                      select r ).OrderByDescending(r => r.RunNumber).ToList<MVReport>();
            return reportcollection;
        }

        /// <summary>
        /// Saves the data based on the settings
        /// </summary>
        public void Save()
        {
            // Any exception is logged and then rethrown, so callers other than AddReport see the
            // failure.
            try
            {
                // ContinueOnConflict asks SubmitChanges to try all pending changes rather than
                // stop at the first conflict; an exception is logged and passed on to the caller.
                _MVSnapOnDBContext.SubmitChanges(System.Data.Linq.ConflictMode.ContinueOnConflict);
            }
            catch (Exception ex)
            {
                Log.Debug("Error while saving data to database", ex);
                throw;
            }
        }

        /// <summary>
        /// Setting the field to null makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_MVSnapOnDBContext != null)
            {
                _MVSnapOnDBContext.Dispose();
                _MVSnapOnDBContext = null;
            }
        }
        #endregion

    }
}
