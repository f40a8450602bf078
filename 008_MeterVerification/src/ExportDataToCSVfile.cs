/*
 * Asks the user for a target file, then writes the meter verification history for the current
 * device and sensor as quoted, tab-delimited UTF-16 text under a .csv name. Execute shows the
 * dialog. ExportToCSV then runs CreateHeader, which opens the shared writer and writes the title
 * and column line; WriteData, which adds one row per report, newest first; and finally closes the
 * writer. Any failure during export is logged, not shown to the user.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.UI;
using MVSnapOnDB;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.Data;

namespace MeterVerification
{
    public class ExportDataToCSVfile : OperationBase, IOperation
    {
        public string ZeroChangeDetails;
        IWidgetController _Controller;
        AMSDeviceIdentity _Identity;
        /// <summary>
        /// CreateHeader creates this writer and WriteData uses it, so CreateHeader must run first;
        /// ExportToCSV keeps that order.
        /// </summary>
        StreamWriter writer;
        /// <summary>
        /// Empty until Execute sets it to a tab, and every header and row built afterwards uses it.
        /// </summary>
        private string DELIMETER = string.Empty;

        /// <summary>
        /// The order of these twelve names is the column order; WriteData appends cells in exactly
        /// this sequence, so a change here must be mirrored there. Each name is also the resource
        /// key for its localized heading.
        /// </summary>
        private string[] header = new string[]{ "RunNumber", "FCFStatus", "TimeInitiated", 
            "LPONormalizedData", "RPONormalizedData", "AbortCode", "StateAtAbort", "StiffnessOutOfLimitsLPO", 
            "StiffnessOutOfLimitsRPO", "TransmitterModel", "SensorSerialNumber", "SensorType"
            };
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controller"></param>
        public ExportDataToCSVfile(IWidgetController controller)
            : base(controller)
        {
            _Controller = controller;
            // Captured once; it is null for a non-AMS identity, and WriteData then throws on
            // _Identity.DeviceID, which ExportToCSV catches and logs.
            _Identity = controller.Device.Identity as AMSDeviceIdentity;
        }

        public bool Execute()
        {
            DELIMETER = "\t";
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.DefaultExt = "Csv";
            saveFileDialog1.Filter = "Csv file (*.csv)|*.csv";
            saveFileDialog1.AddExtension = true;
            saveFileDialog1.RestoreDirectory = true;

            saveFileDialog1.Title = ResourceProvider.GetString("SaveAs");
            saveFileDialog1.FileName = ResourceProvider.GetString("MVData");
            saveFileDialog1.InitialDirectory = System.Windows.Forms.Application.StartupPath;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // The working directory is reset to the application path before exporting and
                // again after the dialog, whether or not the user confirmed.
                System.IO.Directory.SetCurrentDirectory(SnapOnApplication.Path);
                {
                    // FileName holds the full path the user chose, with the .csv extension added
                    // when it was missing.
                    ExportToCSV(saveFileDialog1.FileName);
                }
            }
            System.IO.Directory.SetCurrentDirectory(SnapOnApplication.Path);
            saveFileDialog1.Dispose();
            return true;
        }

        private void ExportToCSV(string path)
        {
            try
            {
                // Header first, then data rows; the writer is closed only after both have
                // finished.
                CreateHeader(path);
                WriteData();
                writer.Dispose();
                writer.Close();
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error("Error while Exporting Meter Verification data to CSV", ex);
            }
        }

        private void CreateHeader(string path)
        {
            // false overwrites any existing file; Encoding.Unicode writes UTF-16 little-endian
            // with a byte-order mark.
            writer = new StreamWriter(path, false, Encoding.Unicode);
            writer.WriteLine('\"' + ResourceProvider.GetString("MVGraphTitle") + '\"');

            Dictionary<string, string> headerDictionary = new Dictionary<string, string>();
            foreach (string variableName in header)
            {
                // Resource lookups can come back empty; the loop below then falls back to the raw
                // name.
                headerDictionary[variableName] = ResourceProvider.GetString(variableName);
            }

            string columns = string.Empty;
            for (int i = 0; i < header.Length; i++)
            {
                var columnName = header[i];
                // Every branch that lacks a non-empty localized text uses the raw variable name.
                // For example, if GetString("AbortCode") returns "", the heading is "AbortCode",
                // so each column still gets a quoted heading.
                if (headerDictionary != null)
                {
                    if (headerDictionary.ContainsKey(columnName))
                    {
                        if (!String.IsNullOrEmpty(headerDictionary[columnName]))
                        {
                            // Every heading, including the last, is followed by a tab, so the line
                            // ends with a delimiter; rows end the same way, which keeps the column
                            // counts aligned.
                            columns += '\"' + headerDictionary[columnName] + '\"' + DELIMETER;
                        }
                        else
                        {
                            columns += '\"' + columnName + '\"' + DELIMETER;
                        }
                    }
                    else
                    {
                        columns += '\"' + columnName + '\"' + DELIMETER;
                    }
                }
                else
                {
                    columns += '\"' + columnName + '\"' + DELIMETER;
                }
            }
            writer.WriteLine(columns);
        }

        private void WriteData()
        {
            
            // A null list leaves the file with only the title and the header line.
            List<MVReport> reportList = App.MeterVerificationContext.GetCollection(_Identity.DeviceID, _Identity.SensorSerialNumber);
            if (reportList == null)
            {
                return;
            }

            // Each list is fetched once by variable name, and each row then picks the entry whose
            // ReportID matches, instead of querying per report.
            List<MVData> mvStatus = App.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_Status");
            List<MVData> mvTimeInitiated = App.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_TimeInitiated");
            List<MVData> mvLPOData = App.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_LPONormalizedData");
            List<MVData> mvRPOData = App.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_RPONormalizedData");
            List<MVData> mvAbortCode = App.MeterVerificationContext.GetMVDataListForName("AbortCode");
            List<MVData> mvAbortStatus = App.MeterVerificationContext.GetMVDataListForName("AbortStatus");
            List<MVData> mvStiffnessLPO = App.MeterVerificationContext.GetMVDataListForName("StiffnessOutOfLimitsLPO");
            List<MVData> mvStiffnessRPO = App.MeterVerificationContext.GetMVDataListForName("StiffnessOutOfLimitsRPO");
            
            List<MVDeviceInfo> mvDeviceInfoList = App.MeterVerificationContext.GetMVDeviceInfoList();

            string sensorModel = string.Empty;
            // The device's "SensorType_Str16" value is used as the sensor model only when a latest
            // report exists; otherwise the model starts empty.
            string transmitterModel = Device.ReadValue<string>("SensorType_Str16");

            MVReport mvReport = App.MeterVerificationContext.GetLatestReport(_Identity.DeviceID, _Identity.SensorSerialNumber);
            if (mvReport != null)
            {
                sensorModel = transmitterModel;
            }

            StatusCode statusCode = StatusCode.Good;

            // Newest first. Reports with a null DateTime sort after all dated ones, and their time
            // cell becomes the fallback text.
            foreach (var report in reportList.OrderByDescending(x => x.DateTime))
            {
                MVDeviceInfo deviceInfo = null;
                MVData deviceData = null;
                if(mvDeviceInfoList!= null && mvDeviceInfoList.Count > 0)
                {
                    // When several device-info records share a ReportID, the first one wins.
                    deviceInfo = mvDeviceInfoList.Where(I => I.ReportID == report.ID).FirstOrDefault();
                }
                
                string transmitterType = deviceInfo != null ? deviceInfo.TransmitterModel : string.Empty;
                if (deviceInfo != null)
                    sensorModel= deviceInfo.SensorModel;

                var row = "\"" + report.RunNumber.ToString() + "\"" + DELIMETER;

                string dataItemValue = string.Empty;
                if (mvStatus != null && mvStatus.Count > 0)
                {
                    deviceData = mvStatus.Where(I => I.ReportID == report.ID).FirstOrDefault();
                    // A report with no matching entry gives null deviceData, so GetDataItemValue
                    // returns empty and the cell gets the resource text for key "0".
                    dataItemValue = GetDataItemValue(report, deviceData, out statusCode);
                }
                else
                {
                    dataItemValue = string.Empty;
                }
                row = row + "\"" + (!String.IsNullOrEmpty(dataItemValue) ? dataItemValue : ResourceProvider.GetString("0")) + "\"" + DELIMETER;

                try
                {
                    // Value throws when DateTime is null, and the catch writes the fallback text.
                    // The date uses the current culture's short format; "hh:mm:ss tt" is a 12-hour
                    // clock, so 14:05:09 becomes "02:05:09 PM" in an English culture.
                    DateTime dt = report.DateTime.Value;
                    string date = dt.ToString("d", System.Globalization.CultureInfo.CurrentCulture);
                    string time = dt.ToString("hh:mm:ss tt");
                    string dateAndTime = date + " " + time;

                    row = row + "\"" + dateAndTime + "\"" + DELIMETER;
                }
                catch (Exception)
                {
                    row = row + "\"" + ResourceProvider.GetString("0") + "\"" + DELIMETER;
                }
                
                if (mvLPOData != null && mvLPOData.Count > 0)
                {
                    deviceData = mvLPOData.Where(I => I.ReportID == report.ID).FirstOrDefault();
                    dataItemValue = GetDataItemValue(report, deviceData, out statusCode);
                }
                else
                {
                    dataItemValue = string.Empty;
                }
                row = row + "\"" + (!String.IsNullOrEmpty(dataItemValue) ? dataItemValue : ResourceProvider.GetString("0")) + "\"" + DELIMETER;
                
                if (mvRPOData != null && mvRPOData.Count > 0)
                {
                    deviceData = mvRPOData.Where(I => I.ReportID == report.ID).FirstOrDefault();
                    dataItemValue = GetDataItemValue(report, deviceData, out statusCode);
                }
                else
                {
                    dataItemValue = string.Empty;
                }
                row = row + "\"" + (!String.IsNullOrEmpty(dataItemValue) ? dataItemValue : ResourceProvider.GetString("0")) + "\"" + DELIMETER;

                if (mvAbortCode != null && mvAbortCode.Count > 0)
                {
                    deviceData = mvAbortCode.Where(I => I.ReportID == report.ID).FirstOrDefault();
                    dataItemValue = GetDataItemValue(report, deviceData, out statusCode);
                }
                else
                {
                    dataItemValue = string.Empty;
                }
                row = row + "\"" + (!String.IsNullOrEmpty(dataItemValue) ? dataItemValue : ResourceProvider.GetString("0")) + "\"" + DELIMETER;

                if (mvAbortStatus != null && mvAbortStatus.Count > 0)
                {
                    deviceData = mvAbortStatus.Where(I => I.ReportID == report.ID).FirstOrDefault();
                    dataItemValue = GetDataItemValue(report, deviceData, out statusCode);
                }
                else
                {
                    dataItemValue = string.Empty;
                }
                row = row + "\"" + (!String.IsNullOrEmpty(dataItemValue) ? dataItemValue : ResourceProvider.GetString("0")) + "\"" + DELIMETER;

                if (mvStiffnessLPO != null && mvStiffnessLPO.Count > 0)
                {
                    deviceData = mvStiffnessLPO.Where(I => I.ReportID == report.ID).FirstOrDefault();
                    dataItemValue = GetDataItemValue(report, deviceData, out statusCode);
                }
                else
                {
                    dataItemValue = string.Empty;
                }
                row = row + "\"" + (!String.IsNullOrEmpty(dataItemValue) ? dataItemValue : ResourceProvider.GetString("0")) + "\"" + DELIMETER;

                if (mvStiffnessRPO != null && mvStiffnessRPO.Count > 0)
                {
                    deviceData = mvStiffnessRPO.Where(I => I.ReportID == report.ID).FirstOrDefault();
                    dataItemValue = GetDataItemValue(report, deviceData, out statusCode);
                }
                else
                {
                    dataItemValue = string.Empty;
                }
                row = row + "\"" + (!String.IsNullOrEmpty(dataItemValue) ? dataItemValue : ResourceProvider.GetString("0")) + "\"" + DELIMETER;

                // The last three cells are the transmitter model (empty without device info), the
                // report's serial number and the sensor model, matching the last three header
                // names.
                row = row + "\"" +  transmitterType  + "\"" + DELIMETER;
                row = row + "\"" + report.SensorSerialNumber + "\"" + DELIMETER;
                row = row + "\"" + sensorModel + "\"" + DELIMETER;
                writer.WriteLine(row);
            }
        }

        /// <summary>
        /// Converts the stored string to the device variable's native type and returns its text
        /// form. It returns the raw string when the device has no definition for that name, and
        /// empty for null data; statusCode is always set to Good.
        /// </summary>
        public string GetDataItemValue(MVReport report, MVData data, out StatusCode statusCode)
        {
            statusCode = StatusCode.Good;

            if (data != null)
            {
                VariableDefinition vd = Device.GetVariableDefinition(data.Name);
                if (vd != null)
                {
                    object value;
                    LanguageNeutralConvertor.ConvertValueToNativeType(vd.DataType, data.Value, out value);
                    return value.ToString();
                }
                return data.Value;
            }
            return string.Empty;
        }
    }

    
}
