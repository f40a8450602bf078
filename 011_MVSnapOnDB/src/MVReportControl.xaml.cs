/*
 * Lists the stored meter verification reports for the current device and sensor, shows one of them
 * as a printable report, and draws a trend chart of the runs up to it. Initialize wires the event
 * handlers and localized headers. On load the reports are fetched, filtered into the selection
 * grid, and the newest qualifying one becomes the current report in
 * MeterVerificationContext.Report. UpdateGraphImageFromReportCollection then draws the trend and
 * calls LoadMeterVerificationReport, which fills the report data sources and the _ReportDatas
 * object from _MVDataLst. SaveReportToPDF and ExportCSV work on whatever report was loaded last,
 * so they only give meaningful output after a load.
 */
namespace MVSnapOnDB
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Forms.Integration;
    using SOLRELIO;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Controls;
    using SOLRELIO.Localization;
    using SOLRELIO.DortaTro;
    using SOLRELIO.Util;
    using Microsoft.Reporting.WinForms;
    using Antlr.StringTemplate;
    using Gigasoft.ProEssentials.Enums;
    using System.Data;
    using System.IO;
    using System.Text;


    public partial class MVReportControl : global::SOLRELIO.Controls.DataControl
    {
        // Global Variables
        private AMSDeviceIdentity _Identity;
        /// <summary>
        /// Read once from the "IsOnlineMV" device feature in Initialize. It chooses the online or
        /// offline chart routine, the run counter label, the report header and the set of note
        /// texts.
        /// </summary>
        private bool IsOnlineMV;
        /// <summary>
        /// Owner and company rows, bound to the "TestInfo1" report data source. This and the other
        /// row collections below are rebuilt on every call to LoadMeterVerificationReport.
        /// </summary>
        private ObservableCollection<DataDictionary> _TestInfoDataSet1;

        /// <summary>
        /// Test name and note rows, plus the spec limit row that is appended later when a stiffness
        /// limit setpoint is stored.
        /// </summary>
        private ObservableCollection<DataDictionary>  _TestDefinition;

        /// <summary>
        /// Contact name and telephone rows, bound to the "TestInfo2" data source.
        /// </summary>
        private ObservableCollection<DataDictionary> _TestInfoDataSet2;

        /// <summary>
        /// Transmitter rows: short tag and long tag (each only when its feature is enabled), model,
        /// serial number and unique ID.
        /// </summary>
        private ObservableCollection<DataDictionary> _DeviceIdentification;

        /// <summary>
        /// Sensor model and sensor serial number rows.
        /// </summary>
        private ObservableCollection<DataDictionary> _SensorIdentification;

        /// <summary>
        /// Operating condition rows built from the flow, density, temperature and pressure items,
        /// plus the flow signal offset at zero flow.
        /// </summary>
        private ObservableCollection<DataDictionary> _SensorConditions;

        /// <summary>
        /// Flow configuration rows: damping, calibration factor, mass, density and volume factors,
        /// and the factory zero.
        /// </summary>
        private ObservableCollection<DataDictionary> _FlowConfigurations;

        /// <summary>
        /// Density configuration rows: density damping, K1, K2, D1 and D2.
        /// </summary>
        private ObservableCollection<DataDictionary> _DensityConfigurations;

        /// <summary>
        /// Yes/No rows telling whether the configuration or the zero changed.
        /// </summary>
        private ObservableCollection<DataDictionary> _TestConditions;

        /// <summary>
        /// Pass/Fail result row and run counter row.
        /// </summary>
        private ObservableCollection<DataDictionary> _MVTestResults;

        /// <summary>
        /// Flat key/value object mirroring the report rows for the CSV template. It is filled
        /// directly and through reflection, where the property names are built as a label plus
        /// "Key" or "Value". A fresh instance is created at the start of each report load, so an
        /// export always reflects the last loaded report.
        /// </summary>
        private ReportData _ReportDatas;

        //Transducer Variables
        private MVTestInfo TestInfo;

        // MV Report collection which fetches results from the database
        private List<MVReport> _AllReports;

        // Variables used in generating Datasource and radar chart
        private List<MVData> _MVDataLst;

        // Variable to invoke all graphsetting functions
        private MVGraphSetting _GraphSettings;

        // Variable to initialize and update graph
        private Gigasoft.ProEssentials.Pego mvGraph;


        // Program local variables
        CultureInfo Info = new CultureInfo("en-US");
        /// <summary>
        /// Creates an instance of the class MeterVerificationContext which contains all the functionalities which interacts with the Database
        /// </summary>
        MeterVerificationContext MeterVerificationContext = new MeterVerificationContext();

        /// <summary>
        /// Run number of the report loaded most recently; it stays empty until
        /// LoadMeterVerificationReport reaches a report.
        /// </summary>
        public string RunNumber = "";

        /// <summary>
        /// Resource provider object to access the localization strings
        /// </summary>
        public IResourceProvider ResourceProvider { get; set; }

        /// <summary>
        /// Function event when MV Report is initialized
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // The resource provider must be assigned before the column headers and converters
            // below, because every one of them reads localized strings through it.
            ResourceProvider = base.Device.ResourceProvider;
            this._Identity = base.Device.Identity as AMSDeviceIdentity;
            // Cached here because the online/offline choice is needed again on every report load
            // and chart update.
            this.IsOnlineMV = base.Device.IsFeatureEnabled("IsOnlineMV");
            base.Controller = base.Device.GetWidget("MeterWidgetVerification");
            // The database fetch runs in the Loaded handler, so the grid and report stay empty
            // until the control is actually loaded.
            Loaded += new RoutedEventHandler(MainWindow_Loaded);
            Unloaded += new RoutedEventHandler(MVReportControl_Unloaded);
            // Picking a row in the previous-reports grid reloads the report and the trend for that
            // run.
            GrdPreviousReports.SelectionChanged += new SelectionChangedEventHandler(grdPreviousReports_SelectionChanged);
            DateTimeColumn.Header = ResourceProvider.GetString("DateTime");
            TestNameColumn.Header = ResourceProvider.GetString("TestName");
            ResultColumn.Header = ResourceProvider.GetString("Result");
            MvRunNumberColumn.Header = ResourceProvider.GetString("RunNumber");
            BtnViewPreviousReport.Content = ResourceProvider.GetString("ViewPreviousTestReport");
            // The converters are looked up from the control's resources and given the provider so
            // they can localize the values they convert. Either step is skipped when the resource
            // is missing or has another type.
            ResultConverter resultConverter = this.FindResource("ResultConverter") as ResultConverter;
            if (resultConverter != null)
            {
                resultConverter.ResourceProvider = ResourceProvider;
            }
            TestNameConverter testNameConverter = this.FindResource("TestNameConverter") as TestNameConverter;
            if (testNameConverter != null)
            {
                testNameConverter.ResourceProvider = ResourceProvider;
            }
            // Passing true for handledEventsToo makes the handler run even when a column header
            // has already marked the drag event as handled. Without it the width clamp could be
            // bypassed.
            this.GrdPreviousReports.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(this.GrdPreviousReports_DragDelta), true);
        }

        //********************************************************\
        // MVReportControl
        //
        // Description: Constructor Function for MVReportControl
        //*********************************************************
        public MVReportControl()
        {
            InitializeComponent();
        }

        /********************************************************\
        /// <summary>
        /// Function to fetch the report result value from report list and display the graph
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //******************************************************/
        void grdPreviousReports_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, and nothing happens until
            // reports have been loaded.
            ReportDataSets reportDataSets = GrdPreviousReports.SelectedItem as ReportDataSets;
            if (reportDataSets != null && _AllReports != null)
            {
                // The current report must be set first, because LoadMeterVerificationReport reads
                // MeterVerificationContext.Report instead of taking a parameter.
                MeterVerificationContext.Report = reportDataSets.Report;
                List<MVReport> reportCollection = new List<MVReport>();
                bool itemIsFound = false;
                // Walks the reports newest first. Once the selected ID is met, itemIsFound stays
                // true, so the selected report and every older one are collected. For runs dated
                // D1<D2<D3<D4 with D3 selected, the walk D4,D3,D2,D1 collects D3,D2,D1.
                foreach (MVReport report in _AllReports.OrderByDescending(x => x.DateTime))
                {
                    if (report.ID == reportDataSets.Report.ID)
                    {
                        itemIsFound = true;
                    }
                    if (itemIsFound)
                    {
                        reportCollection.Add(report);
                    }
                }
                // Reversing puts the runs oldest first for the trend chart, so the example above
                // becomes D1,D2,D3. Unlike the load handler, this path does not filter on source
                // type or abort code.
                reportCollection.Reverse();
                UpdateGraphImageFromReportCollection(reportCollection);
                // The popup holding the grid is closed once the new report is shown.
                ViewReportPopUP.IsOpen = false;
            }
        }

        /********************************************************\
        /// <summary>
        /// Function to close the graph settings and release the report viewer when the control is unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="">e</param>
        //******************************************************/

        #region MVReportControl_Unloaded
        private void MVReportControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Closes the chart settings and releases the report's sandbox app domain. Any
            // exception is caught and ignored so unloading always finishes.
            try
            {
                if (_GraphSettings != null)
                {
                    _GraphSettings.Close();
                }

                ReportViewer rViewer = ReportHost.Child as ReportViewer;
                if (rViewer != null)
                {
                    rViewer.LocalReport.ReleaseSandboxAppDomain();
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        /********************************************************\
        /// <summary>
        /// Function to fetch the each report value from database and store it to report list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="">e</param>
        //******************************************************/

        #region MainWindow_Loaded
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            
            // Reports are fetched for this device's ID and sensor serial number only.
            _AllReports = MeterVerificationContext.GetReportCollection(_Identity.DeviceID, _Identity.SensorSerialNumber);
            // With no reports, only the button is disabled. No graph or report load happens, so
            // the viewer keeps whatever it had before.
            if (_AllReports != null && _AllReports.Count > 0)
            {
                BtnViewPreviousReport.IsEnabled = true;
                List<ReportDataSets> reportDataSets = new List<ReportDataSets>();
                MVReport defaultReport = null;
                List<MVReport> reportCollection = new List<MVReport>();
                // Abort codes and test info are fetched once for all reports and then matched to
                // each report by ReportID inside the loop, which avoids one query per report.
                List<MVData> abortCodeCollection = MeterVerificationContext.GetMVDataListForName("AbortCode");
                List<MVTestInfo> mvTestInfoCollection = MeterVerificationContext.GetMVTestInfoList();
                // Newest first, so the first report that qualifies becomes the default.
                foreach (MVReport report in _AllReports.OrderByDescending(x => x.DateTime))
                {
                    MVData abortCode = null;
                    if (abortCodeCollection != null && abortCodeCollection.Count>0)
                    {
                        // Takes the first AbortCode entry for this report, or null when the report
                        // has none.
                        abortCode = abortCodeCollection.Where(I => I.ReportID == report.ID).FirstOrDefault();
                    }
                    var routineType = report.SourceType;
                    // A report is listed only when its SourceType is nonzero and it has an
                    // AbortCode entry whose value is exactly "0". A report with no AbortCode entry
                    // is never listed.
                    if (routineType != 0 && (abortCode != null && abortCode.Value == "0"))
                    {
                        var reportDataSet = new ReportDataSets();
                        reportDataSet.Report = report;
                        reportDataSet.TestInfo = null;
                        if (mvTestInfoCollection != null && mvTestInfoCollection.Count > 0)
                        {
                            // TestInfo stays null when no test info row matches this report.
                            reportDataSet.TestInfo = mvTestInfoCollection.Where(I => I.ReportID == report.ID).FirstOrDefault();
                        }
                        // Skips adding an entry that ReportDataSets' equality treats as already
                        // present.
                        if (!reportDataSets.Contains(reportDataSet))
                        {
                            reportDataSets.Add(reportDataSet);
                        }
                        if (defaultReport == null)
                        {
                            // Because the walk is newest first, this keeps the newest qualifying
                            // report.
                            defaultReport = report;
                        }
                    }
                    // If defaultReport is not null always add the values to the reportCollection. This will update the trend chart with the available values
                    if (defaultReport != null)
                    {
                        // Collection starts at the default report and then takes every older
                        // report, qualifying or not. For the walk R5 (aborted), R4 (qualifies), R3
                        // (aborted), it gives R4,R3, and R5 is left out as newer than the default.
                        reportCollection.Add(report);
                    }
                    
                }
                
                // The grid shows only the qualifying reports, while the trend can also contain
                // non-qualifying older ones.
                GrdPreviousReports.ItemsSource = reportDataSets;
                // The default stays null when no report qualifies. LoadMeterVerificationReport
                // then clears the data sources and returns without loading anything.
                MeterVerificationContext.Report = defaultReport;
                // Reversed to oldest first before charting, as in the selection handler.
                reportCollection.Reverse();
                UpdateGraphImageFromReportCollection(reportCollection);
            }
            else
            {
                BtnViewPreviousReport.IsEnabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Function to Ypdate the Trend Graph and Load the result parameters from the database to load the meter verification report
        /// </summary>
        /// <param name="reportCollection"></param>
        private void UpdateGraphImageFromReportCollection(List<MVReport> reportCollection)
        {
            // The trend is redrawn only for a non-empty list, but the report is reloaded in either
            // case.
            if (reportCollection != null && reportCollection.Count > 0)
            {
                UpdateTrendGraph(reportCollection);
            }
            // A non-empty image name makes LoadMeterVerificationReport point the report at
            // MVReportChart.png instead of MVChart.png.
            LoadMeterVerificationReport("MVReportChart");
        }

       /// <summary>
       /// Function to  upload resultant data to fetch transducer, sensor and test conditions from the database and Load it to the meter verification report
       /// </summary>
       /// <param name="image"></param>
        private void LoadMeterVerificationReport(string image)
        {
           
            // Data sources are cleared and _ReportDatas is replaced before the null check. With no
            // current report, the viewer is left with no data sources and a later CSV export
            // writes an empty object.
            RptViewer.LocalReport.DataSources.Clear();
            _ReportDatas = new ReportData();
            #region Fetch TestInformation
            if (MeterVerificationContext.Report == null)
            {
                return;
            }
                // TestInfo may be null. In that case the test info collections stay empty,
                // although _TestDefinition can still receive the spec limit row below.
                TestInfo = MeterVerificationContext.GetTestInfo(MeterVerificationContext.Report);
                
                #region Load transducer owner, company, name and note to reportData from the database

                _TestInfoDataSet1 = new ObservableCollection<DataDictionary>();
                _TestInfoDataSet2 = new ObservableCollection<DataDictionary>();
                _TestDefinition = new ObservableCollection<DataDictionary>();

                #region Set Report datasource for Transmitter Tag
                if (TestInfo != null)
                {
                    _TestInfoDataSet1.Add(new DataDictionary { DataKey = ResourceProvider.GetString("Owner"), DataValue = TestInfo.InstrumentOwner });
                    _TestInfoDataSet1.Add(new DataDictionary { DataKey = ResourceProvider.GetString("Company"), DataValue = TestInfo.Company });
                    _TestDefinition.Add(new DataDictionary { DataKey = ResourceProvider.GetString("TestName"), DataValue = TestInfo.TestName });
                    _TestDefinition.Add(new DataDictionary { DataKey = ResourceProvider.GetString("Note"), DataValue = TestInfo.Note });

                    // The same values are copied into _ReportDatas so the CSV template sees what
                    // the report rows show.
                    _ReportDatas.OwnerKey     = ResourceProvider.GetString("Owner");
                    _ReportDatas.OwnerValue   = TestInfo.InstrumentOwner;

                    _ReportDatas.CompanyKey   = ResourceProvider.GetString("Company");
                    _ReportDatas.CompanyValue = TestInfo.Company;

                    _ReportDatas.ContactKey   = ResourceProvider.GetString("MeterVerification_ContactName");
                    _ReportDatas.ContactValue = TestInfo.TestedBy;

                    _ReportDatas.TelephoneKey   = ResourceProvider.GetString("MeterVerification_Telephone");
                    _ReportDatas.TelephoneValue = TestInfo.Telephone;

                    _ReportDatas.TestNameKey   = ResourceProvider.GetString("TestName");
                    _ReportDatas.TestNameValue = TestInfo.TestName;

                    _ReportDatas.NoteKey   = ResourceProvider.GetString("Note");
                    _ReportDatas.NoteValue = TestInfo.Note;

                    _TestInfoDataSet2.Add(new DataDictionary { DataKey = ResourceProvider.GetString("MeterVerification_ContactName"), DataValue = TestInfo.TestedBy });
                    _TestInfoDataSet2.Add(new DataDictionary { DataKey = ResourceProvider.GetString("MeterVerification_Telephone"), DataValue = TestInfo.Telephone });

                }
                #endregion
                #endregion

                #region Load transducer  short tag, long tag, model and unique id to reportData from the database
                // All transmitter and sensor rows are skipped when no device info is stored for
                // the report.
                MVDeviceInfo deviceInfo = MeterVerificationContext.GetDeviceInfo(MeterVerificationContext.Report);
                _DeviceIdentification = new ObservableCollection<DataDictionary>();
                _SensorIdentification = new ObservableCollection<DataDictionary>();
                #region Set Report datasource for Transmitter Tag
                if (deviceInfo != null)
                {
                    // The short tag row appears only with the feature enabled, but TagKey and
                    // TagValue are always filled further down.
                    if (base.Device.IsFeatureEnabled("IsShortTagAvailable"))
                    {
                        _DeviceIdentification.Add(new DataDictionary { DataKey = ResourceProvider.GetString("TransmitterTag"), DataValue = deviceInfo.Tag });
                    }
                    
                    // The long tag fields are reset so the CSV shows blanks when the feature is
                    // off. When it is on, the key gets a trailing ":" that the row label does not
                    // have.
                    _ReportDatas.LongTagKey   = string.Empty;
                   _ReportDatas.LongTagValue = string.Empty; 
                    if (base.Device.IsFeatureEnabled("IsLongTagAvailable"))
                    {
                        _DeviceIdentification.Add(new DataDictionary { DataKey = ResourceProvider.GetString("Transmitter_longTag"), DataValue = deviceInfo.LongTag });
                      _ReportDatas.LongTagKey   = ResourceProvider.GetString("Transmitter_longTag") + ":";
                      _ReportDatas.LongTagValue = deviceInfo.LongTag;
                    }
                    _DeviceIdentification.Add(new DataDictionary { DataKey = ResourceProvider.GetString("TransModel"), DataValue = deviceInfo.TransmitterModel });
                    _DeviceIdentification.Add(new DataDictionary { DataKey = ResourceProvider.GetString("TranSerialNum"), DataValue = deviceInfo.TransmitterSerialNumber });

                    // The unique ID and the sensor serial number come from the report record, not
                    // from the device info.
                    _DeviceIdentification.Add(new DataDictionary { DataKey = ResourceProvider.GetString("CPUniqueID"), DataValue = MeterVerificationContext.Report.CPHartUniqueID });
                   
                    _ReportDatas.TagKey   = ResourceProvider.GetString("TransmitterTag");
                    _ReportDatas.TagValue = deviceInfo.Tag;

                    _ReportDatas.ModelKey   = ResourceProvider.GetString("TransModel");
                    _ReportDatas.ModelValue = deviceInfo.TransmitterModel;

                    _ReportDatas.TransSerialNumberKey   = ResourceProvider.GetString("TranSerialNum");
                    _ReportDatas.TransSerialNumberValue = deviceInfo.TransmitterSerialNumber;

                    _ReportDatas.CPUniqeIDKey   = ResourceProvider.GetString("CPUniqueID");
                    _ReportDatas.CPUniqeIDValue = MeterVerificationContext.Report.CPHartUniqueID;
                    
                    _SensorIdentification.Add(new DataDictionary { DataKey = ResourceProvider.GetString("SensorModel"), DataValue = deviceInfo.SensorModel });
                    _SensorIdentification.Add(new DataDictionary { DataKey = ResourceProvider.GetString("SensorSerialNum"), DataValue = MeterVerificationContext.Report.SensorSerialNumber });

                    _ReportDatas.SensorModelKey   = ResourceProvider.GetString("SensorModel");
                    _ReportDatas.SensorModelValue = deviceInfo.SensorModel;

                    _ReportDatas.SensorSerialNumberKey   = ResourceProvider.GetString("SensorSerialNum");
                    _ReportDatas.SensorSerialNumberValue = MeterVerificationContext.Report.SensorSerialNumber;
                }
                #endregion
                #endregion

                // Must run before any GetData or SetReportDatasource call below, because every
                // value lookup searches this list by item name.
                _MVDataLst = MeterVerificationContext.GetMVDataListForReport(MeterVerificationContext.Report.ID);

                #region Load Normal flow, flow rate changed percentage,changed amount, normal PSD, PSD Drive gain changed percentage,changed amount,stiffinessthreshold and flow meter pulse signal offset
                #region Load Normal flow, flow rate changed percentage,changed amount and flow Meter pulse signal offset to report data

                _SensorConditions = new ObservableCollection<DataDictionary>();
                // These items are passed with an empty label, so SetReportDatasource takes the
                // label from the variable definition, or else from the item name. The units come
                // from each item's unit variable.
                string[] SensorData = new string[]{"MassFlowRate","VolumeFlowRate","GSVRefVolumeFlowRate","Density","Temperature","External_PressureInput"};
                for (int itemCount = 0; itemCount < SensorData.Length; itemCount++)
                {
                   string  itemName = SensorData[itemCount];

                    // Volume Flow rate and GSV only available in Liquid and Gas configurations respectively
                   if (itemName == "GSVRefVolumeFlowRate")
                   {
                       if(base.Device.IsFeatureEnabled("Gas"))
                       {
                          SetReportDatasource(itemName, "","",ref _SensorConditions);
                       }
                   }
                    else if (itemName == "VolumeFlowRate")
                    {
                        if (base.Device.IsFeatureEnabled("Liquid"))
                        {
                            SetReportDatasource(itemName, "","",ref _SensorConditions);
                        }
                    }
                    else
                    {
                        // Items with no stored value are still attempted; SetReportDatasource
                        // returns without adding a row when GetData yields a blank string.
                        SetReportDatasource(itemName, "","", ref _SensorConditions);
                    }
                }


                string FlowRateUnitText = "";
                string flowMeterPulseSignalOffsetUnitText = ResourceProvider.GetString("MicroSecondUnit");
                // The label "CurrentZero" also selects the CurrentZeroKey/Value properties of
                // _ReportDatas. The unit is fixed as the localized microsecond text.
                SetReportDatasource("FlowSignalOffsetAtZeroFlow", "CurrentZero", flowMeterPulseSignalOffsetUnitText, ref _SensorConditions);


                string PercentText = ResourceProvider.GetString("Percent");

                // Stiffness Limit Set Limit
                FlowRateUnitText = GetData("StiffnessLimitSetpoint");
                // GetData returns "" when the setpoint is not stored, and then no spec limit row
                // is added.
                if (!string.IsNullOrEmpty(FlowRateUnitText))
                {
                    double Value = Convert.ToDouble(FlowRateUnitText);
                    // A value below 1 is treated as a fraction and scaled to percent: 0.5 becomes
                    // 50, while 50 stays 50. Both the parse and the ToString use the current
                    // culture.
                    Value = (Value < 1) ? (Value * 100) : Value;
                    string ConvertedValue = Value.ToString();
                    // The spec limit goes into the test definition group rather than the sensor
                    // conditions.
                    SetReportDatasourceFromValue(ConvertedValue, "SpecLimit", PercentText, ref _TestDefinition);
                }

                #endregion
                #endregion

                #region Load configuration changed and device setup changed to report data
                _TestConditions = new ObservableCollection<DataDictionary>();
                // FlowRateUnitText is reused as a scratch string for each stored value read below.
                FlowRateUnitText = GetData("ConfigChanged");
                if (!string.IsNullOrEmpty(FlowRateUnitText))
                {
                    // Convert.ToBoolean accepts "True" or "False" in any letter case, and the
                    // result is shown as the localized Yes or No.
                    string ChangedValue = (Convert.ToBoolean(FlowRateUnitText) == true) ? ResourceProvider.GetString("Yes") : ResourceProvider.GetString("No");
                    SetReportDatasourceFromValue(ChangedValue, "ConfigurationChanged", "", ref _TestConditions);
                }
                FlowRateUnitText = GetData("ZeroChanged");
                if (!string.IsNullOrEmpty(FlowRateUnitText))
                {
                    string ChangedValue = (Convert.ToBoolean(FlowRateUnitText) == true) ? ResourceProvider.GetString("Yes") : ResourceProvider.GetString("No");
                    SetReportDatasourceFromValue(ChangedValue, "ZeroChanged", "", ref _TestConditions);
                }
                #endregion

                #region Load MV Result and MV run counter

                _MVTestResults = new ObservableCollection<DataDictionary>();
                // The stored result is converted to a boolean, so true shows as Pass and false as
                // Fail.
                var result = (Convert.ToBoolean(MeterVerificationContext.Report.Result)) ? ResourceProvider.GetString("Pass") : ResourceProvider.GetString("Fail");
                _MVTestResults.Add(new DataDictionary { DataKey = ResourceProvider.GetString("MeterVerification"), DataValue = result });
                _ReportDatas.MVResultKey = ResourceProvider.GetString("MeterVerification");
                _ReportDatas.MVResultValue = result;
                // Only the counter label differs between online and offline; both show the
                // report's run number.
                if (IsOnlineMV)
                {
                    _MVTestResults.Add(new DataDictionary { DataKey = ResourceProvider.GetString("MVRunCounter"), DataValue = MeterVerificationContext.Report.RunNumber.ToString() });
                    _ReportDatas.RunCounterKey = ResourceProvider.GetString("MVRunCounter");
                }
                else
                {
                    _MVTestResults.Add(new DataDictionary { DataKey = ResourceProvider.GetString("MeterVeriCounter"), DataValue = MeterVerificationContext.Report.RunNumber.ToString() });
                    _ReportDatas.RunCounterKey = ResourceProvider.GetString("MeterVeriCounter");
                }
                // The public RunNumber and the CSV value both hold the run number as a plain
                // string.
                RunNumber = Convert.ToString(MeterVerificationContext.Report.RunNumber);
                _ReportDatas.RunCounterValue = Convert.ToString(MeterVerificationContext.Report.RunNumber);
                #endregion

                #region Load configuration group to report data
                string Seconds = ResourceProvider.GetString("Sec");

                _FlowConfigurations = new ObservableCollection<DataDictionary>();

                // Here the label argument is a resource key and also the prefix of the
                // _ReportDatas property pair, e.g. "FlowDamping" fills FlowDampingKey and
                // FlowDampingValue.
                SetReportDatasource("FlowRateInternalDamping", "FlowDamping", Seconds,ref _FlowConfigurations);
                SetReportDatasource("FlowCalFactor_Str10", "FlowCalibrationFactor","",ref _FlowConfigurations);
                SetReportDatasource("MassRateFactor", "MassFactor", "",ref _FlowConfigurations);
                SetReportDatasource("DensityFactor", "DensityFactor", "",ref _FlowConfigurations);
                SetReportDatasource("VolumeRateFactor", "VolumeFactor", "",ref _FlowConfigurations);
                SetReportDatasource("FactoryFlowSignalOffsetAtZeroFlow", "FactoryZero", flowMeterPulseSignalOffsetUnitText, ref _FlowConfigurations);
                #endregion

                #region Load configuration group to report data
                _DensityConfigurations = new ObservableCollection<DataDictionary>();
                string GramPerCm3 = ResourceProvider.GetString("GramPerCm3Unit");
                SetReportDatasource("DensityInternalDamping", "DensityDamping", Seconds,ref _DensityConfigurations);
                // K1 and K2 are shown with the same microsecond unit text as the flow offsets, and
                // D1 and D2 with grams per cubic centimetre.
                SetReportDatasource("DensityCalConstant1", "K1", flowMeterPulseSignalOffsetUnitText,ref _DensityConfigurations);
                SetReportDatasource("DensityCalConstant2", "K2", flowMeterPulseSignalOffsetUnitText,ref _DensityConfigurations);
                SetReportDatasource("Density1", "D1", GramPerCm3, ref _DensityConfigurations);
                SetReportDatasource("Density2", "D2", GramPerCm3,ref _DensityConfigurations);
                #endregion
            #endregion

            #region MeterVerificationReport
            RptViewer.LocalReport.EnableExternalImages = true;
            RptViewer.LocalReport.ReportEmbeddedResource = "MVSnapOnDB.MVReport.rdlc";
            // The report definition file is expected in the application folder.
            RptViewer.LocalReport.ReportPath = SnapOnApplication.Path + "\\MVReport.rdlc";
            RptViewer.ZoomMode = ZoomMode.PageWidth;
            RptViewer.ShowFindControls = false;
            // Each data source name must match a dataset name in the report definition, or
            // rendering fails.
            RptViewer.LocalReport.DataSources.Add(new ReportDataSource("TestInfo1", _TestInfoDataSet1));
            RptViewer.LocalReport.DataSources.Add(new ReportDataSource("TestInfo2", _TestInfoDataSet2));
            RptViewer.LocalReport.DataSources.Add(new ReportDataSource("DeviceIndentification", _DeviceIdentification));
            RptViewer.LocalReport.DataSources.Add(new ReportDataSource("TestDefinition", _TestDefinition));
            RptViewer.LocalReport.DataSources.Add(new ReportDataSource("SensorModel", _SensorIdentification));
            RptViewer.LocalReport.DataSources.Add(new ReportDataSource("SensorCondition", _SensorConditions));
            RptViewer.LocalReport.DataSources.Add(new ReportDataSource("TestCondition", _TestConditions));
            RptViewer.LocalReport.DataSources.Add(new ReportDataSource("MVTestResults", _MVTestResults));
            RptViewer.LocalReport.DataSources.Add(new ReportDataSource("FlowConfig", _FlowConfigurations));
            RptViewer.LocalReport.DataSources.Add(new ReportDataSource("DensityConfig", _DensityConfigurations));
            // The stored timestamp is cast straight to DateTime. Date and time are rendered with
            // the current culture's long formats.
            DateTime Date_Time = (DateTime)MeterVerificationContext.Report.DateTime;
            string Date = Date_Time.ToLongDateString();
            string Time = Date_Time.ToLongTimeString();
            string MainHeader = (IsOnlineMV) ? ResourceProvider.GetString("Meter_Verfication") : ResourceProvider.GetString("MeterVerification");
            RptViewer.LocalReport.SetParameters(new ReportParameter("MainHeader", MainHeader));
            RptViewer.LocalReport.SetParameters(new ReportParameter("MvReportDate", Date));
            RptViewer.LocalReport.SetParameters(new ReportParameter("MvReportTime", Time));
            RptViewer.LocalReport.SetParameters(new ReportParameter("Header2", ResourceProvider.GetString("StructualIntegrityMethod")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("Note1", ResourceProvider.GetString("Convertmasstoair")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("FooterNote", ResourceProvider.GetString("FooterNote1")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("TransmitterIdentification", ResourceProvider.GetString("TransmitterIdentification")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("SensorIdentification", ResourceProvider.GetString("SensorIdentification")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("FlowConfiguration", ResourceProvider.GetString("FlowConfigurationScreen")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("DensityConfiguration", ResourceProvider.GetString("Density_Configuration")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("TestDefinition", ResourceProvider.GetString("TestDefinition")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("SensorOperatingConditions", ResourceProvider.GetString("SensorOperatingConditions")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("TestCondition", ResourceProvider.GetString("TestCondition")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("MeterVerificationTestResults", ResourceProvider.GetString("MeterVerificationTestResults")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("CustomerSignature", ResourceProvider.GetString("CustomerSignature")));
            // Adds the note title and note text parameters, picking the online or offline texts.
            SetNoteText();
            string appPath = SnapOnApplication.Path;
            // An empty image name selects MVChart.png; the only caller passes "MVReportChart",
            // which selects MVReportChart.png. The image is only referenced by path here and is
            // not written by this method.
            string imgPath = string.IsNullOrEmpty(image) ? "file://" + appPath + "\\" + "MVChart.png" : "file://" + appPath + "\\" + "MVReportChart.png";
            RptViewer.LocalReport.SetParameters(new ReportParameter("ImgPath", imgPath));
            // Renders the report with the data sources and parameters set above.
            RptViewer.RefreshReport();
            #endregion
        }

        #region setReportDatasourceFromValue
        /// <summary>
        /// Function to set the label, value and unit to the report datasource from the value 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="itemName"></param>
        /// <param name="staticUnit"></param>
        /// <param name="collection"></param>
        internal void SetReportDatasourceFromValue(string value, string itemName, string staticUnit, ref ObservableCollection<DataDictionary> collection)
        {
            try
            {
                
                // An empty value adds nothing and leaves _ReportDatas untouched.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                string label = ResourceProvider.GetString(itemName);
                // The row shows the value followed by a space and the unit, e.g. value "50" with
                // unit text U gives "50 U".
                collection   .Add(new DataDictionary { DataKey = label, DataValue = value + " " + staticUnit });
                // The property names are built from itemName. When ReportData has no such pair,
                // the lookup yields null and the SetValue call throws; the exception is logged,
                // but the row added above stays.
                PropertyInfo label1  = _ReportDatas.GetType().GetProperty(itemName + "Key");
                PropertyInfo value1 = _ReportDatas.GetType().GetProperty(itemName + "Value");
                label1.SetValue(_ReportDatas, label, null);
                value1.SetValue(_ReportDatas, (value + " " + staticUnit), null);

            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
        }
        #endregion

        #region setReportDatasource
        /// <summary>
        /// Function to set the label, value and  unit to the report datasource
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="label"></param>
        /// <param name="staticUnit"></param>
        /// <param name="collection"></param>
        internal void SetReportDatasource(string itemName, string label, string staticUnit, ref ObservableCollection<DataDictionary> collection)
        {

            try
            {
                // GetData returns the formatted value, or "" when the item is not stored for this
                // report.
                string  itemValue = GetData(itemName);
                string itemUnit = staticUnit;
                string valueString = "";
                string RefLabel = label;
                VariableDefinition itemData = base.Device.GetVariableDefinition(itemName);
                VariableDefinition unitItem = GetUnitDefinitionForItem(itemName);
                // The unit is looked up from the item's unit variable and used only when the
                // caller gave no static unit.
                if (unitItem != null)
                {
                    MVData unitItemData = null;
                    if (_MVDataLst != null && _MVDataLst.Count > 0)
                    {
                        unitItemData = _MVDataLst.Where(I => I.Name == unitItem.Name).FirstOrDefault();
                    }
                    if (unitItemData != null && string.IsNullOrEmpty(itemUnit))
                    {
                        // The stored unit value is converted to an int code and mapped to the
                        // label of the matching enumeration item.
                        itemUnit = GetUnitText(unitItem, Convert.ToInt32(unitItemData.Value));
                    }
                }
                // A blank value ends the call without a row. This check comes after the unit
                // lookup, so that lookup can still run for missing items.
                if (string.IsNullOrWhiteSpace(itemValue))
                {
                    return;
                }
                valueString   = itemValue;

                if (string.IsNullOrEmpty(RefLabel))
                {
                    // Label precedence: caller's label, then the variable definition's label, then
                    // the raw item name.
                    RefLabel = (itemData != null && !string.IsNullOrEmpty(itemData.Label)) ? itemData.Label : itemName;
                }
                // The GSV value is written into the VolumeFlowRate properties of _ReportDatas. If
                // both the gas and the liquid features were enabled, GSV is processed after volume
                // flow and overwrites it there.
                if (itemName == "GSVRefVolumeFlowRate")
                {
                    // The unit text is passed through the resource provider again as a key, for
                    // both static and enumeration-derived units.
                    collection.Add(new DataDictionary { DataKey = ResourceProvider.GetString(itemName), DataValue = valueString + " " + ResourceProvider.GetString(itemUnit) });

                    PropertyInfo RefLabel1 = _ReportDatas.GetType().GetProperty("VolumeFlowRateKey");
                    PropertyInfo value1 = _ReportDatas.GetType().GetProperty("VolumeFlowRateValue");

                    RefLabel1.SetValue(_ReportDatas, ResourceProvider.GetString(itemName), null);
                    value1.SetValue(_ReportDatas, (valueString + " " + ResourceProvider.GetString(itemUnit)), null);
                }
                else
                {
                    collection.Add(new DataDictionary { DataKey = ResourceProvider.GetString(RefLabel), DataValue = valueString + " " + ResourceProvider.GetString(itemUnit) });

                    // The property pair is named after the label. When the label came from a
                    // definition and has no matching pair, the row is still added and the thrown
                    // exception is logged.
                    PropertyInfo RefLabel1 = _ReportDatas.GetType().GetProperty(RefLabel + "Key");
                    PropertyInfo value1 = _ReportDatas.GetType().GetProperty(RefLabel + "Value");

                    RefLabel1.SetValue(_ReportDatas, ResourceProvider.GetString(RefLabel), null);
                    value1.SetValue(_ReportDatas, (valueString + " " + ResourceProvider.GetString(itemUnit)), null);                    
                }

            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
        }
        #endregion

        /// <summary>
        /// Set report data to note
        /// </summary>
        private void SetNoteText()
        {
            // Note titles are the same for both modes; only the three note bodies switch between
            // the online and offline resource strings.
            RptViewer.LocalReport.SetParameters(new ReportParameter("MVUserNote", ResourceProvider.GetString("NOTES")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("Notes1Title", ResourceProvider.GetString("Notes1Title")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("Notes2Title", ResourceProvider.GetString("Notes2Title")));
            RptViewer.LocalReport.SetParameters(new ReportParameter("Notes3Title", ResourceProvider.GetString("Notes3Title")));
            if (IsOnlineMV)
            {
                RptViewer.LocalReport.SetParameters(new ReportParameter("MVNotes1", ResourceProvider.GetString("MVNotes1")));
                RptViewer.LocalReport.SetParameters(new ReportParameter("MVNotes2", ResourceProvider.GetString("MVNotes2")));
                RptViewer.LocalReport.SetParameters(new ReportParameter("MVNotes3", ResourceProvider.GetString("MVNotes3")));
            }
            else
            {
                RptViewer.LocalReport.SetParameters(new ReportParameter("MVNotes1", ResourceProvider.GetString("MVNotes1offline")));
                RptViewer.LocalReport.SetParameters(new ReportParameter("MVNotes2", ResourceProvider.GetString("MVNotes2offline")));
                RptViewer.LocalReport.SetParameters(new ReportParameter("MVNotes3", ResourceProvider.GetString("MVNotes3offline")));
            }
        }

        #region GetData
        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="ItemName"></param>
        /// <returns></returns>
        internal string GetData(string ItemName)
        {
            MVData dataitem  = null;

            if (_MVDataLst != null && _MVDataLst.Count > 0)
            {
                // Takes the first stored entry whose Name equals the item name.
                dataitem = _MVDataLst.Where(I => I.Name == ItemName).FirstOrDefault();
            }

            if (dataitem != null)
            {
                VariableDefinition itemData = base.Device.GetVariableDefinition(ItemName);
                if (itemData != null)
                {
                    object nativeType;
                    // The stored string is converted to the native type named by the definition's
                    // DataType before formatting.
                    LanguageNeutralConvertor.ConvertValueToNativeType(itemData.DataType, dataitem.Value, out nativeType);


                    var formatter = itemData as ElementDefinition;
                    // Uses the formatter named on the definition, so the displayed value follows
                    // the device's formatting.
                    var valueFormatter = base.Device.GetFormatter(formatter.Formatter);

                    if ((valueFormatter != null))
                    {
                        // use the formatter to get a properly formatted value in the event
                        // one exists
                        return valueFormatter.Format(nativeType, "");
                    }
                }
                // Without a definition or a formatter, the raw stored value is returned using the
                // en-US culture.
                return Convert.ToString(dataitem.Value, Info);

            }
            // An empty string means the item is not stored; callers treat it as "add no row".
            return "";
        }
        #endregion

        #region SaveReportToPDF
        /// <summary>
        /// Function to generate Meter verification report PDF
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveReportToPDF(string filePath)
        {
            // The current culture is captured first and restored on the current thread after
            // rendering.
            CultureInfo currentCultureInfo = CultureInfo.CurrentCulture;
            // The file is always named Report.PDF inside the given folder.
            filePath += "\\Report.PDF";
            Warning[] warnings;
            string[] streamids;
            string mimeType;
            string encoding;
            string extension;
            //Export the RDLC Report to Byte Array.
            byte[] bytes = RptViewer.LocalReport.Render("PDF", null, out mimeType, out encoding, out extension, out streamids, out warnings);

            //Write the Report
            if (!string.IsNullOrEmpty(filePath))
            {
                // FileMode.Create overwrites an existing Report.PDF. Render is not inside a try,
                // so rendering or file errors reach the caller.
                FileStream stream = new FileStream(filePath, FileMode.Create);
                stream.Write(bytes, 0, bytes.Length);
                stream.Dispose();
                stream.Close();
            }
            System.Threading.Thread.CurrentThread.CurrentCulture = currentCultureInfo;
           
        }
        #endregion

        #region Export_CSV
        /// <summary>
        /// Function to write Report data to CSV file
        /// </summary>
        /// <param name="filePath"></param>
        public void ExportCSV(string filePath)
        {
            try
            {
                // Writes Report.csv in the given folder, overwriting any existing file, encoded as
                // UTF-16.
                filePath += "\\Report.csv";
                StreamWriter csvFile = new StreamWriter(filePath, false, Encoding.Unicode);
                // The CSV layout comes from a text template resolved under the application's
                // Repositories folder.
                StreamReader reader  = new StreamReader(SnapOnApplication.GetAbsoultePath(@"Repositories\MVReportTemplate.txt"));
                StringTemplate template = new StringTemplate(reader.ReadToEnd());
                // The template reads the ReportData attribute, so the CSV holds only what the last
                // report load put into _ReportDatas.
                template.SetAttribute("ReportData", _ReportDatas);
                string result = template.ToString();
                csvFile.Write(result);
                csvFile.Close();
                csvFile.Dispose();
            }
            catch (Exception ex)
            {
                // Any failure while reading the template or writing the file is logged, and the
                // method returns without rethrowing.
                Log.Error("Exception Captured", ex);
            }
        }
        #endregion

        #region btnViewPreviousReport_Click
        /// <summary>
        /// Event to open ViewReportPopUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViewPreviousReport_Click(object sender, RoutedEventArgs e)
        {
            // The popup holds the previous-reports grid; picking a row there closes it again.
            ViewReportPopUP.IsOpen = true;
        }
        #endregion

        #region reportHost_GotFocus
        /// <summary>
        /// Event to close ViewReportPopUP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void reportHost_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus moving into the hosted report viewer closes the popup.
            ViewReportPopUP.IsOpen = false;
        }
        #endregion

        #region UpdateTrendGraph
        /// <summary>
        /// Function to update the Trend Chart with the available values
        /// </summary>
        /// <param name="reportCollection"></param>
        private void UpdateTrendGraph(List<MVReport> reportCollection)
        {
            try
            {
                // A new chart object is created on each call, and _GraphSettings is replaced with
                // one bound to it.
                mvGraph = new Gigasoft.ProEssentials.Pego();

                // The size is fixed at 674 by 483.
                mvGraph.Height = 483;

                mvGraph.Width = 674;

                _GraphSettings = new MVGraphSetting(mvGraph, ResourceProvider, base.Device.FDADeviceConfiguration, MeterVerificationContext);

                if (IsOnlineMV)
                {
                    // The whole oldest-first report list goes to the online or offline drawing
                    // routine.
                    _GraphSettings.OnlineSupport(reportCollection);
                }
                else
                {
                    _GraphSettings.OfflineDevice(reportCollection);
                }

                // The chart is disposed as soon as drawing returns and is not kept. _GraphSettings
                // remains and is closed when the control unloads.
                mvGraph.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error("Meter Verification Test result page UpdateView fuction error", ex);
            }
        }
        #endregion

        /// <summary>
        /// Function to perform Drag operation over the column header of listView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GrdPreviousReports_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The drag comes from the Thumb inside a column header template; the header is found
            // through the Thumb's templated parent.
            Thumb ConnTarget = e.OriginalSource as Thumb;
            GridViewColumnHeader ColHeader = ConnTarget.TemplatedParent as GridViewColumnHeader;

            if (ColHeader != null)
            {
                // The width is clamped to 120–180 while dragging, so a drag to 100 sets 120 and a
                // drag to 200 sets 180.
                if (ColHeader.Column.ActualWidth < 120)
                {
                    ColHeader.Column.Width = 120;
                }
                if (ColHeader.Column.ActualWidth > 180)
                {
                    ColHeader.Column.Width = 180;
                }

            }
        }

        #region GetUnitDefinitionForItem
        /// <summary>
        /// Function to fetch the Unit definition for the item
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public VariableDefinition GetUnitDefinitionForItem(string name)
        {
            // The item's "Unit" property holds the name of another variable, and that variable's
            // definition is returned. The result is null when either piece is missing.
            var definition = base.Device.GetVariableDefinition(name);

            if (definition != null)
            {
                PropertyDefinition unitPropertyDefinition = definition.GetElement("Unit") as PropertyDefinition;

                if (unitPropertyDefinition != null && unitPropertyDefinition.Value != null)
                {
                    return base.Device.GetVariableDefinition(unitPropertyDefinition.Value);
                }
            }
            return null;
        }
        #endregion

        #region GetUnitText
        /// <summary>
        /// Gets the unit text
        /// </summary>
        /// <param name="unitDataItem">The unit definition.</param>
        /// <param name="unitCode">The unit code.</param>
        /// <returns>The unit text.</returns>
        public string GetUnitText(VariableDefinition  unitDataItem, int unitCode)
        {
            Guard.ArgumentNotNull(unitCode, "unitCode");
            string unitText = string.Empty;
            if (unitDataItem != null)
            {
                // The unit variable's "Enum" property names an enumeration in the device's
                // enumeration section.
                PropertyDefinition  enumProp = unitDataItem.GetElement("Enum") as PropertyDefinition;

                if (enumProp != null)
                {
                    var enumSection = base.Device.FDADeviceConfiguration.GetSection("enumerationSection");
                    EnumerationDefinition enumerations = enumSection.GetElement(enumProp.Value) as EnumerationDefinition;

                    if (enumerations != null)
                    {
                        // Scans the enumeration for the first item whose numeric value equals the
                        // code. For example, code 3 returns the label of the item whose Value is
                        // "3".
                        foreach (var item in enumerations.Children)
                        {
                            EnumItemDefinition enumItem = (EnumItemDefinition)item;
                            if (Convert.ToInt32(enumItem.Value) == unitCode)
                            {
                                unitText = enumItem.Label;
                                break;
                            }
                        }
                    }
                }
            }

            // Empty when there is no definition, enumeration or matching item.
            return unitText;
        }
        #endregion

        private delegate void ControlCloseDelegate();
    }
}
