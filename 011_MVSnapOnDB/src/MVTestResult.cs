/*
 * Builds the meter verification result view for one device and sensor pair. The constructor stores
 * the graph control, the device, the widget controller, the two lookup identifiers and the
 * MeterVerificationContext, and sizes the graph. Load then reads the online feature flag and
 * fetches the latest report. It draws the graph through MVGraphSetting, picks a pass, fail or
 * abort icon path with localized status text, and runs the navigation check last.
 * GetMeterVerificationStatus fills the shared MVDataList for the latest report, and
 * GetDataItemValue searches only that list, so item lookups return an empty string until that step
 * has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Data.Linq.Mapping;
using System.Data.Linq.SqlClient;
using MVSnapOnDB.Properties;
using System.Windows.Controls;
using System.IO;
using WinInterop = System.Windows.Forms.Integration;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using SOLRELIO.Localization;
using SOLRELIO.Configuration;

namespace MVSnapOnDB
{
    public class MVTestResult
    {
        /// <summary>
        /// Value of MVReport.SourceType that SetNavigationWorkFlow looks for when scanning the
        /// report history.
        /// </summary>
        const int SnapOn_Initiated = 1;
      
        #region Private Fields
        private Pego mvGraph;
        /// <summary>
        /// Chooses the branch in SetNavigationWorkFlow; it starts false, so the latest-report
        /// branch runs unless this is set.
        /// </summary>
        private bool IsLauchedFromPreviousTestResult = false;
        private MVReport _LatestReport = null;
        private IResourceProvider ResourceProvider;
        /// <summary>
        /// Source of every report and data item lookup in this class; assigned only in the
        /// constructor.
        /// </summary>
        private MeterVerificationContext MeterVerificationContext;
        private bool IsOnlineMV = false;
        private IDevice _Device;
        private IWidgetController _DeviceWidget;
        /// <summary>
        /// The "0" defaults are replaced in the constructor; together with SensorSerialNumber this
        /// value selects which reports are loaded.
        /// </summary>
        private string CPHartDeviceID = "0";
        private string SensorSerialNumber = "0";
        /// <summary>
        /// Data items of _LatestReport, loaded by GetMeterVerificationStatus and searched by
        /// GetDataItemValue; null until that load.
        /// </summary>
        private List<MVData> MVDataList;
        /// <summary>
        /// Icon resource path and localized message chosen by SetMeterVerificationResult; both stay
        /// empty when there is no latest report.
        /// </summary>
        string ImagePath = "";
        string StatusText = "";
        #endregion Private Fields
        #region Public Methods
        /// <summary>
        /// Names of twelve report data items in a fixed order.
        /// </summary>
        string[] header = { "RunNumber", 
                                "FCFStatus",
                                "TimeInitiated",
                                "LPONormalizedData",
                                "RPONormalizedData",
                                "AbortCode",
                                "StateAtAbort",
                                "StiffnessOutOfLimitsLPO",
                                "StiffnessOutOfLimitsRPO",
                                "DeviceTypeCode",
                                "SensorSerialNumber",
                                "SensorType"};
        #endregion
        /// <summary>
        /// Device must not be null, because its ResourceProvider is read here, and MvGraph must not
        /// be null, because InitializePego sizes it straight away.
        /// </summary>
        public MVTestResult(Pego MvGraph, IDevice Device, IWidgetController _IDeviceWidget, string HartDeviceID, string Sensorserialnum, MeterVerificationContext mvContext)
        {
            mvGraph = MvGraph;
            _Device = Device;
            _DeviceWidget = _IDeviceWidget;
            ResourceProvider = Device.ResourceProvider;
            CPHartDeviceID = HartDeviceID;
            SensorSerialNumber = Sensorserialnum;
            MeterVerificationContext = mvContext;
            InitializePego();
        }

        public void InitializePego()
        {
            mvGraph.Height = 600;
            mvGraph.Width = 674;
        }

        public void Load()
        {
            // Read here rather than in the constructor, so UpdateView treats the device as offline
            // if Load has not run.
            IsOnlineMV = _Device.IsFeatureEnabled("IsOnlineMV");
            //Get report based on device id and serial number.
            _LatestReport = MeterVerificationContext.GetLatestReport(CPHartDeviceID, SensorSerialNumber);
            // Must follow the report fetch, since SetMeterVerificationResult inside LoadGraph
            // works from _LatestReport.
            LoadGraph();
            // Runs last because its latest-report branch reads AbortCode through MVDataList, which
            // LoadGraph fills via SetMeterVerificationResult.
            SetNavigationWorkFlow();
        }
        private void SetNavigationWorkFlow()
        {
            if (IsLauchedFromPreviousTestResult)
            {
                // Walks the reports for this device and sensor until it meets one whose SourceType
                // equals SnapOn_Initiated and whose AbortCode item is "0".
                List<MVReport> reportCollection = MeterVerificationContext.GetReportCollection(CPHartDeviceID, SensorSerialNumber);
                if (reportCollection != null && reportCollection.Count > 0)
                {
                    bool flag = false;
                    foreach (MVReport report in reportCollection)
                    {
                        MVData mvData = MeterVerificationContext.GetMVData(report, "AbortCode");
                        if (report.SourceType == SnapOn_Initiated && mvData.Value == "0")
                        {
                            flag = true;
                            break;
                        }
                    }
                }
            }
            else // Latest TestResult
            {
                if (_LatestReport != null)
                {
                    StatusCode statusCode;
                    string AbortCode = GetDataItemValue(_LatestReport, "AbortCode", out statusCode);
                    MVDeviceInfo deviceInfo = MeterVerificationContext.GetDeviceInfo(_LatestReport);
                }
            }
        }

        #region Private Methods

        private void LoadGraph()
        {
            try
            {
                // The whole report history for the pair goes to the graph; the pass or fail
                // decision that follows uses only _LatestReport.
                List<MVReport> reportCollection = MeterVerificationContext.GetReportCollection(CPHartDeviceID, SensorSerialNumber);
                UpdateView(reportCollection);
                SetMeterVerificationResult();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Decides pass or fail from the data items of _LatestReport; _LatestReport must not be
        /// null, because its ID is read first to load MVDataList.
        /// </summary>
        private bool GetMeterVerificationStatus()
        {
            bool isMeterVerificationPassed = false;
            StatusCode status = StatusCode.Good;
            MVDataList = MeterVerificationContext.GetMVDataListForReport(_LatestReport.ID);
            // Device type code 8006 is judged by the two stiffness counters; every other type is
            // judged by MVState, or by the FCF datalog status when MVState is empty.
            if (_Device.Identity.DeviceTypeCode != 8006)
            {
                String meterVerificationStatus = GetDataItemValue(_LatestReport, "MVState", out status);
                String fcfVDatalogStatus = GetDataItemValue(_LatestReport, "FCFVDatalog_Status", out status);
                // MVState takes precedence when present; text that bool.TryParse rejects leaves
                // the result false, and when both items are empty the result also stays false.
                if (!String.IsNullOrEmpty(meterVerificationStatus))
                {
                    bool.TryParse(GetDataItemValue(_LatestReport, "MVState", out status), out isMeterVerificationPassed);
                }
                else if (!String.IsNullOrEmpty(fcfVDatalogStatus))
                {
                    int status1 = 0;
                    int.TryParse(fcfVDatalogStatus, out status1);
                    // A set 0x0080 bit means failure: "128" gives 128 & 0x80 = 0x80 and so false,
                    // while "1" gives true; text that does not parse becomes 0 and counts as
                    // passed.
                    isMeterVerificationPassed = (status1 & 0x0080) == 0x0080 ? false : true;
                }
            }
            else
            {
                ushort LPO = 0;
                ushort.TryParse(GetDataItemValue(_LatestReport, "StiffnessOutOfLimitsLPO", out status), out LPO);
                ushort RPO = 0;
                ushort.TryParse(GetDataItemValue(_LatestReport, "StiffnessOutOfLimitsRPO", out status), out RPO);
                // The sum is computed as int, so two large counters cannot wrap; LPO "0" and RPO
                // "2" give 2, a failure, and unparsable counters count as 0.
                if ((LPO + RPO) > 0)
                {
                    isMeterVerificationPassed = false;
                }
                else
                {
                    isMeterVerificationPassed = true;
                }
            }
            return isMeterVerificationPassed;
        }

        /// <summary>
        /// Sets ImagePath and StatusText from the latest report; with no latest report they keep
        /// their earlier values, and an exception is logged and leaves whatever was already set.
        /// </summary>
        private void SetMeterVerificationResult()
        {
            try
            {
                if (_LatestReport != null)
                {
                    StatusCode statusCode = StatusCode.Good;
                    bool? resultValue = _LatestReport.Result;
                    // Must come before AbortCode is read, because this call loads MVDataList,
                    // which GetDataItemValue searches.
                    bool IsMeterVerificationPassed = GetMeterVerificationStatus();

                    string AbortCode = GetDataItemValue(_LatestReport, "AbortCode", out statusCode);
                    // AbortCode is compared as language-neutral text; the empty string returned
                    // for a missing item falls into the abort branch.
                    if (AbortCode == "0")
                    {
                        // Result is nullable, so a missing result counts as not passed, as does a
                        // false outcome from the data items.
                        if (resultValue.HasValue && resultValue.Value && (IsMeterVerificationPassed != false)) //  as its default value is null
                        {                            
                            ImagePath = "/ConfigFiles;component/Images/TickMark.ico";
                            StatusText = ResourceProvider.GetString("MeterVerificationPassMessage");
                        }
                        else
                        {                            
                            ImagePath = "/ConfigFiles;component/Images/ExlamatoryMark.ico";
                            StatusText = ResourceProvider.GetString("MeterVerificationFailMessage");
                        }
                    }
                    else
                    {
                        ImagePath = "/ConfigFiles;component/Images/ErrorIcon.png";
                        StatusText = ResourceProvider.GetString("Abort_Text");
                    }
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error("Exception Captured", ex);
            }
        }

        /// <summary>
        /// Fetches the report's data items afresh from the context and takes the first one with the
        /// given name. Its text is converted to the system locale and parsed as float; a missing
        /// item or text that fails to parse yields 0.
        /// </summary>
        float GetDataSetValue(MVReport report, string itemName)
        {
            float returnValue = 0;
            List<MVData> mvDataList = MeterVerificationContext.GetMVDataListForReport(report.ID);
            var mvData = mvDataList.Where(r => r.Name == itemName).FirstOrDefault();
            if (mvData != null)
            {
                float val = 0;
                object value = null;
                value = LanguageNeutralConvertor.ConvertValueToSystemLocale(mvData.Value);
                float.TryParse(value.ToString(), out val); return val;
            }
            return returnValue;
        }
        #endregion Private Methods

        #region Private Methods
        private void UpdateView(List<MVReport> reportCollection)
        {
            try
            {
                // A new MVGraphSetting is built on each call, bound to the same graph control;
                // IsOnlineMV picks online or offline drawing.
                MVGraphSetting mvgraphsetting = new MVGraphSetting(mvGraph, ResourceProvider, _Device.FDADeviceConfiguration,MeterVerificationContext);

                if (IsOnlineMV)
                {
                    mvgraphsetting.OnlineSupport(reportCollection);
                }
                else
                {
                    mvgraphsetting.OfflineDevice(reportCollection);
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error("Meter Verification Test result page UpdateView fuction error", ex);
            }
        }

        /// <summary>
        /// The report argument is not consulted: the value comes from MVDataList, the items of
        /// _LatestReport, and statusCode is always Good. When the device defines the variable, the
        /// text is converted to its native data type in language-neutral form; otherwise the stored
        /// text is returned, and an empty string means there is no such item.
        /// </summary>
        public string GetDataItemValue(MVReport report, string itemName, out StatusCode statusCode)
        {
            statusCode = SOLRELIO.Common.StatusCode.Good;
            MVData mvData = null;
            if (this.MVDataList != null && MVDataList.Count > 0)
            {
                mvData = MVDataList.Where(I => I.Name == itemName).FirstOrDefault();
            }
            if (mvData != null)
            {
                VariableDefinition variableDefinition = _Device.GetVariableDefinition(itemName);
                if (variableDefinition != null)
                {
                    //Get the language independent data item value. 
                    Object convertedValue;
                    LanguageNeutralConvertor.ConvertValueToNativeType(variableDefinition.DataType, mvData.Value, out convertedValue);
                    return convertedValue.ToString();
                }
                return mvData.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Works like GetDataItemValue, except that it looks the item up in the given report
        /// through the context and converts it with SystemLanguageConvertor.
        /// </summary>
        public string GetDataItemValueAsLocaleFormat(MVReport report, string itemName, out StatusCode statusCode)
        {
            statusCode = SOLRELIO.Common.StatusCode.Good;
            MVData mvData = MeterVerificationContext.GetMVData(report, itemName);
            if (mvData != null)
            {
                VariableDefinition variableDefinition = _Device.GetVariableDefinition(itemName);
                if (variableDefinition != null)
                {
                    Object convertedValue;
                    SystemLanguageConvertor.ConvertValueToNativeType(variableDefinition.DataType, mvData.Value, out convertedValue);
                    return convertedValue.ToString();
                }
                return mvData.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Renders the Windows Forms control at its current size into a bitmap, copies that bitmap
        /// and writes the copy to SIGraph.gif under SnapOnApplication.Path.
        /// </summary>
        private void SaveAsBMP(System.Windows.Forms.Control control)
        {
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
            System.Drawing.Bitmap bm = new System.Drawing.Bitmap(bmp, bmp.Width, bmp.Height);
            bm.Save(SnapOnApplication.Path + "\\SIGraph.gif");
            bm.Dispose();


        }
        #endregion

    }
    #region Exposed structure
    /// <summary>
    /// Plain holder of report fields as pairs of strings, each Key property beside its matching
    /// Value property.
    /// </summary>
    public class ReportData
    {
        public String OwnerKey { get; set; }
        public String OwnerValue { get; set; }
        public String CompanyKey { get; set; }
        public String CompanyValue { get; set; }
        public String ContactValue { get; set; }
        public String ContactKey { get; set; }
        public String TelephoneKey { get; set; }
        public String TelephoneValue { get; set; }
        public String TestNameKey { get; set; }
        public String TestNameValue { get; set; }
        public String NoteKey { get; set; }
        public String NoteValue { get; set; }
        public String SpecLimitKey { get; set; }
        public String SpecLimitValue { get; set; }
        public String TagKey { get; set; }
        public String TagValue { get; set; }
        public String LongTagKey { get; set; }
        public String LongTagValue { get; set; }
        public String ModelKey { get; set; }
        public String ModelValue { get; set; }
        public String TransSerialNumberKey { get; set; }
        public String TransSerialNumberValue { get; set; }
        public String CPUniqeIDKey { get; set; }
        public String CPUniqeIDValue { get; set; }
        public String SensorModelKey { get; set; }
        public String SensorModelValue { get; set; }
        public String SensorSerialNumberKey { get; set; }
        public String SensorSerialNumberValue { get; set; }
        public String CPAssemblyNumberKey { get; set; }
        public String CPAssemblyNumberValue { get; set; }
        public String FlowDampingKey { get; set; }
        public String FlowDampingValue { get; set; }
        public String FlowCalibrationFactorKey { get; set; }
        public String FlowCalibrationFactorValue { get; set; }
        public String MassFactorKey { get; set; }
        public String MassFactorValue { get; set; }
        public String DensityFactorKey { get; set; }
        public String DensityFactorValue { get; set; }
        public String VolumeFactorKey { get; set; }
        public String VolumeFactorValue { get; set; }
        public String FactoryZeroKey { get; set; }
        public String FactoryZeroValue { get; set; }
        public String DensityDampingKey { get; set; }
        public String DensityDampingValue { get; set; }
        public String K1Key { get; set; }
        public String K1Value { get; set; }
        public String K2Key { get; set; }
        public String K2Value { get; set; }
        public String D1Key { get; set; }
        public String D2Key { get; set; }
        public String D1Value { get; set; }
        public String D2Value { get; set; }
        public String MassFlowRateKey { get; set; }
        public String MassFlowRateValue { get; set; }
        public String VolumeFlowRateKey { get; set; }
        public String VolumeFlowRateValue { get; set; }
        public String DensityKey { get; set; }
        public String DensityValue { get; set; }
        public String TemperatureKey { get; set; }
        public String TemperatureValue { get; set; }
        public String External_PressureInputKey { get; set; }
        public String External_PressureInputValue { get; set; }
        public String CurrentZeroKey { get; set; }
        public String CurrentZeroValue { get; set; }
        public String ConfigurationChangedKey { get; set; }
        public String ConfigurationChangedValue { get; set; }
        public String ZeroChangedKey { get; set; }
        public String ZeroChangedValue { get; set; }

        public String MVResultKey { get; set; }
        public String MVResultValue { get; set; }
        public String RunCounterKey { get; set; }
        public String RunCounterValue { get; set; }
    }

    #endregion Exposed structure
}
