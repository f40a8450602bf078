/*
 * Shows one stored meter verification report, picked by a device ID and a timestamp, in a report
 * viewer and lets the user save it. The Loaded handler fetches the report through
 * MeterVerificationContext and then calls Load. Load either switches to a "no report" view, or
 * gathers the device's earlier reports for the trend graph built by MVGraphSetting and then fills
 * the viewer. That fill writes every row twice: once into a bound collection and once into a
 * ReportData object, which ExportCSV later passes to a text template. The creator must set
 * ResourceProvider and FDADeviceConfiguration before the window loads, and Unloaded tears down the
 * viewer and disposes the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using Microsoft.Reporting.WinForms;
using SOLRELIO.DortaTro;
using System.Globalization;
using NLog;
using Antlr.StringTemplate;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials;
using System.Windows.Controls;
using System.Windows.Input;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Localization;
using SOLRELIO.DortaTro.MVPlugIn;
using SOLRELIO.Util;
using IValueFormatter = SOLRELIO.Localization.IValueFormatter;

namespace MVSnapOnDB
{
    public partial class MVReportWindow : Window, IDisposable
    {
        /// <summary>
        /// Every exception caught in this class is written to this logger at Debug or Error level
        /// and is not rethrown, so callers never see failures directly.
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger("MVReportWindow");
        /// <summary>
        /// A fixed en-US culture that GetData uses when no formatter applies, so raw values print
        /// the same whatever the thread culture is. Dispose clears its cached data and then drops
        /// it.
        /// </summary>
        CultureInfo Info = new CultureInfo("en-US");

        /// <summary>
        /// Load sets this from the report's IsOffline flag. It picks the online or offline graph
        /// routine, the run counter label, the main header and the set of note texts.
        /// </summary>
        private bool IsOnlineMV = false;
        /// <summary>
        /// The device ID and timestamp passed to the constructor. LoadReport hands both to
        /// MeterVerificationContext.GetReport to find the report to show.
        /// </summary>
        public string _AMSID;
        public DateTime _DateTime;
        /// <summary>
        /// The creator must assign this before the window loads. ApplyLabel, the report builder and
        /// the save dialog caption all read text from it, and ApplyLabel has no try block around
        /// those reads.
        /// </summary>
        public IResourceProvider ResourceProvider;
        /// <summary>
        /// The device configuration read by GetVariableDefinition, GetFormatter and GetUnitText
        /// through its variable, formatter and enumeration sections. It is also passed on to
        /// MVGraphSetting.
        /// </summary>
        public FDADeviceConfiguration FDADeviceConfiguration;

        /// <summary>
        /// Created together with the window. Load stores the chosen report in its Report property,
        /// and every later build step reads that property. Dispose disposes the context and sets
        /// the field to null.
        /// </summary>
        public MeterVerificationContext MeterVerificationContext = new MeterVerificationContext();

        /// <summary>
        /// Each collection below becomes one named data source of the report definition.
        /// LoadMeterVerificationReport creates them again on every call.
        /// </summary>
        private ObservableCollection<DataDictionary> _TestInfoDataSet1;
        private ObservableCollection<DataDictionary> _TestDefinition;
        private ObservableCollection<DataDictionary> _TestInfoDataSet2;
        private ObservableCollection<DataDictionary> _DeviceIdentification;
        private ObservableCollection<DataDictionary> _SensorIdentification;
        private ObservableCollection<DataDictionary> _SensorConditions;
        private ObservableCollection<DataDictionary> _FlowConfigurations;
        private ObservableCollection<DataDictionary> _DensityConfigurations;
        private ObservableCollection<DataDictionary> _TestConditions;
        private ObservableCollection<DataDictionary> _MVTestResults;
        /// <summary>
        /// A flat set of key and value properties that mirrors the report rows. The two
        /// SetReportDatasource methods find its properties by name through reflection, and
        /// ExportCSV passes it to the CSV template.
        /// </summary>
        public ReportData _ReportDatas;

        /// <summary>
        /// The shown report's run number as text; a null run number becomes an empty string.
        /// </summary>
        public string RunNumber = "";
       
        /// <summary>
        /// Every stored report for the same transmitter ID and sensor serial number, the shown
        /// report among them. Load filters this list to get the input for the trend graph.
        /// </summary>
        private List<MVReport> _AllReports;

        public MVTestInfo TestInfo;
        public MVDeviceInfo DeviceInfo;
        /// <summary>
        /// The data rows of the shown report. GetData and SetReportDatasource search it by Name and
        /// take the first match.
        /// </summary>
        private List<MVData> _MVDataLst;
        /// <summary>
        /// Kept after each trend graph build so that UnloadReport and Dispose can release it.
        /// </summary>
        private MVGraphSetting _GraphSettings;
        Pego mvGraph;

        /// <summary>
        /// Only records the lookup key and hooks Loaded and Unloaded. Any exception, including one
        /// from InitializeComponent, is swallowed, which leaves a window with no handlers attached.
        /// </summary>
        public MVReportWindow(string AMSID, DateTime datetime)
        {
            try
            {

                InitializeComponent();
                _AMSID = AMSID;
                _DateTime = datetime;
                // Loading waits for the Loaded event, so ResourceProvider and
                // FDADeviceConfiguration can still be assigned after construction.
                this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
                this.Unloaded += new RoutedEventHandler(MVReportWindow_Unloaded);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the window title, the "no report" text and both button captions from resource
        /// keys. It runs after LoadReport, so the texts are set even when the report build failed.
        /// </summary>
        private void ApplyLabel()
        {
           ReportWindow.Title = ResourceProvider.GetString("Report");
           NoReportAvailText.Text = ResourceProvider.GetString("NoReportAvail");
            SaveReport.Content = ResourceProvider.GetString("SaveReport");
            Close.Content = ResourceProvider.GetString("Close");
        }

        /// <summary>
        /// This constructor hooks neither Loaded nor Unloaded. A window created this way shows
        /// nothing until Load or LoadReport is called from outside, and closing it does not tear
        /// down the viewer.
        /// </summary>
        public MVReportWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An empty handler: it is attached on Loaded and removed in UnloadReport, and it gives
        /// subreports no data.
        /// </summary>
        private void LocalReport_SubreportProcessing(object sender, SubreportProcessingEventArgs e)
        {
            
        }

        /// <summary>
        /// The viewer and its host are released first. The handler then removes itself so it runs
        /// only once, and Dispose finally releases the data and the context.
        /// </summary>
        private void MVReportWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            UnloadReport();
            Unloaded -= MVReportWindow_Unloaded;
            Dispose();
        }

        /// <summary>
        /// The order matters: the subreport hook and the toolbar fix need the viewer, LoadReport
        /// fills it, and ApplyLabel comes last. The handler removes itself, so a second Loaded
        /// event does not build the report again.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            RptViewer.LocalReport.SubreportProcessing += new SubreportProcessingEventHandler(LocalReport_SubreportProcessing);
            ToolStripTextBoxFixer.FixToolbarTextBoxes(RptViewer);
            LoadReport();
            ApplyLabel();
            Loaded -= MainWindow_Loaded;
        }
      

        /// <summary>
        /// Fetches the report for the stored ID and timestamp and passes it to Load, which treats a
        /// null result as "no report". Exceptions from the fetch or from Load are logged at Debug
        /// and swallowed, leaving the window in its initial layout.
        /// </summary>
        public void LoadReport() 
        {
            try
            {
                MVReport reportToAccess = MeterVerificationContext.GetReport(_DateTime, _AMSID);
                
                Load(reportToAccess);
            }
            catch(Exception ee)
            {
                Log.Debug("Ecxception caught in Load Report.." + ee.ToString());
            }
     
        }

        /// <summary>
        /// Chooses between the "no report" view and a full report. For a full report it collects
        /// the earlier history, builds the trend graph and fills the viewer. Example: history runs
        /// 3, 4, 5 and 6 in time order with a shown run of 5 give a graph over runs 3, 4 and 5.
        /// </summary>
        public void Load(MVReport mvReport)
        {
            bool LoadEmptyReport = false;
            if (mvReport != null)
            {
                // Looks up this report's AbortCode data row, which the check below uses.
                var one = MeterVerificationContext.GetMVData(mvReport, "AbortCode");
                // A nonzero AbortCode or a SourceType of 0 both send the window to the "no report"
                // state. A missing AbortCode row counts like an empty value, as 0. The code is
                // parsed as a 16-bit integer, so a stored value outside Int16 range throws here and
                // is caught by LoadReport.
                int data = one == null ? 0 : Convert.ToInt16(one.Value);
                if (data != 0 || mvReport.SourceType == 0)
                {
                    LoadEmptyReport = true;
                }
            }
            else
            {
                LoadEmptyReport = true;
            }
       
            // The empty view hides the report host and the Save button and shows the text. The
            // fields and the viewer are left untouched.
            if (LoadEmptyReport)
            {
                ReportHost.Visibility = System.Windows.Visibility.Collapsed;
                SaveReport.Visibility = System.Windows.Visibility.Collapsed;
                NoReportAvailText.Visibility = System.Windows.Visibility.Visible;
                return; 
            }
            // IsOffline is nullable and is read through .Value, so a report with a null flag
            // throws InvalidOperationException here. LoadReport then logs it.
            IsOnlineMV = mvReport.IsOffline.Value ? false : true;
            
            // History of the same transmitter and sensor pair, with the shown report included.
            _AllReports = MeterVerificationContext.GetReportCollection(mvReport.CPHartUniqueID, mvReport.SensorSerialNumber);
            List<MVReport> newCollection = new List<MVReport>();

            // Walks the history oldest first and stops at the first report whose run number is
            // higher than the shown one, so later entries are dropped even if their run numbers
            // are lower. A comparison with a null run number on either side is false and never
            // stops the walk.
            foreach (var report in _AllReports.OrderBy(x => x.DateTime))
            {
                if(report.RunNumber > mvReport.RunNumber && report.RunNumber != null && mvReport.RunNumber != null)
                {
                    break;
                }

                if (report != null)
                {
                    newCollection.Add(report);
                }
            }
            // Set before the graph and the report are built, because UpdateTrendGraph and
            // LoadMeterVerificationReport both read MeterVerificationContext.Report.
            MeterVerificationContext.Report = mvReport;
            UpdateGraphImageFromReportCollection(newCollection);

            newCollection = null;
        }

        /// <summary>
        /// Releases the graph settings, the report viewer and the host that holds it. All steps
        /// share one try block, so a failure at any step silently skips every step after it.
        /// </summary>
        public void UnloadReport()
        {
            try
            {
                if (_GraphSettings != null)
                {
                    _GraphSettings.Dispose(); 
                    _GraphSettings.Close();
                }

                if (RptViewer != null)
                {
                    // Removing a newly created delegate works because delegates compare equal when
                    // their target and method match.
                    RptViewer.LocalReport.SubreportProcessing -= new SubreportProcessingEventHandler(LocalReport_SubreportProcessing);
                    if (RptViewer.LocalReport.DataSources != null && RptViewer.LocalReport.DataSources.Count > 0)
                    {
                        RptViewer.LocalReport.DataSources.Clear();
                    }
                    if (RptViewer.LocalReport != null)
                    {
                        RptViewer.LocalReport.Dispose();
                    }
                    // Frees the separate app domain the local report used for processing; the
                    // viewer control is disposed right after.
                    RptViewer.LocalReport.ReleaseSandboxAppDomain();
                    RptViewer.Dispose();
                    RptViewer = null;
                }
                // Detaches the WinForms host from the window's logical tree and empties it before
                // disposing it, so the host no longer holds the viewer.
                ReportWindow.RemoveLogicalChild(ReportHost);
                ReportHost.Child = null;
                ReportHost.Dispose();
                ReportHost = null;
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Builds the trend graph only when the filtered history has at least one report, then
        /// always builds the report. The graph step runs first, before the report's chart image
        /// path is set.
        /// </summary>
        private void UpdateGraphImageFromReportCollection(List<MVReport> reportCollection)
        {
            if(reportCollection != null && reportCollection.Count > 0)
            {
                UpdateTrendGraph(reportCollection);
            }
            // This is the only call shown and it passes a non-empty name, so
            // LoadMeterVerificationReport takes the MVReportChart.png branch.
            LoadMeterVerificationReport("MVReportChart");
        }

        /// <summary>
        /// Builds every data source and parameter from MeterVerificationContext.Report and
        /// refreshes the viewer. Each section fills a bound collection and the matching
        /// _ReportDatas properties. An exception stops the build midway and is logged at Debug; the
        /// sources added so far stay, and no refresh happens.
        /// </summary>
        private void LoadMeterVerificationReport(string image)
        {
            try
            {
            
                // Clearing first keeps a repeated build from adding data sources with the same
                // names twice.
                RptViewer.LocalReport.DataSources.Clear();
                // A new ReportData for each build, so a CSV export holds only values from this
                // report.
                _ReportDatas = new ReportData();
                //1 Test Information
                if (MeterVerificationContext.Report == null)
                {
                    // Returning here leaves the data sources cleared and the viewer not refreshed.
                    return;
                }
                // When no test info comes back, the three collections stay empty but are still
                // bound below, so the tables render with no rows.
                TestInfo = MeterVerificationContext.GetTestInfo(MeterVerificationContext.Report);
                _TestInfoDataSet1 = new ObservableCollection<DataDictionary>();
                _TestInfoDataSet2 = new ObservableCollection<DataDictionary>();
                _TestDefinition = new ObservableCollection<DataDictionary>();
                if (TestInfo != null)
                {
                    // Owner and company go to the first table, test name and note to the test
                    // definition table, and contact and telephone to the second table. A null
                    // field becomes an empty string.
                    _TestInfoDataSet1.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("Owner"),
                        DataValue = TestInfo.InstrumentOwner == null ? string.Empty : TestInfo.InstrumentOwner
                    });
                    _TestInfoDataSet1.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("Company"),
                        DataValue = TestInfo.Company == null ? string.Empty : TestInfo.Company
                    });
                    _TestDefinition.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("TestName"),
                        DataValue = TestInfo.TestName == null ? string.Empty : TestInfo.TestName
                    });
                    _TestDefinition.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("Note"),
                        DataValue = TestInfo.Note == null ? string.Empty : TestInfo.Note
                    });


                    _ReportDatas.OwnerKey = ResourceProvider.GetString("Owner");
                    _ReportDatas.OwnerValue = TestInfo.InstrumentOwner == null ? string.Empty : TestInfo.InstrumentOwner;
                    _ReportDatas.CompanyKey = ResourceProvider.GetString("Company");
                    _ReportDatas.CompanyValue = TestInfo.Company == null ? string.Empty : TestInfo.Company;
                    _ReportDatas.ContactKey = ResourceProvider.GetString("MeterVerification_ContactName");
                    _ReportDatas.ContactValue = TestInfo.TestedBy == null ? string.Empty : TestInfo.TestedBy;
                    _ReportDatas.TelephoneKey = ResourceProvider.GetString("MeterVerification_Telephone");
                    _ReportDatas.TelephoneValue = TestInfo.Telephone == null ? string.Empty : TestInfo.Telephone;
                    _ReportDatas.TestNameKey = ResourceProvider.GetString("TestName");
                    _ReportDatas.TestNameValue = TestInfo.TestName == null ? string.Empty : TestInfo.TestName;
                    _ReportDatas.NoteKey = ResourceProvider.GetString("Note");
                    _ReportDatas.NoteValue = TestInfo.Note == null ? string.Empty : TestInfo.Note;

                    _TestInfoDataSet2.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("MeterVerification_ContactName"),
                        DataValue = TestInfo.TestedBy == null ? string.Empty : TestInfo.TestedBy
                    });
                    _TestInfoDataSet2.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("MeterVerification_Telephone"),
                        DataValue = TestInfo.Telephone == null ? string.Empty : TestInfo.Telephone
                    });
                }
                
                //2 Device Information
                DeviceInfo = MeterVerificationContext.GetDeviceInfo(MeterVerificationContext.Report);
                _DeviceIdentification = new ObservableCollection<DataDictionary>();
                _SensorIdentification = new ObservableCollection<DataDictionary>();
                if (DeviceInfo != null)
                {
                    // A tag or long tag row is skipped only when the value is exactly empty. A
                    // null tag is not equal to "", so it is still added, with a null value.
                    if (DeviceInfo.Tag != "")
                    {
                        _DeviceIdentification.Add(new DataDictionary()
                        {
                            DataKey = ResourceProvider.GetString("TransmitterTag"),
                            DataValue = DeviceInfo.Tag
                        });
                    }
                    if (DeviceInfo.LongTag != "")
                    {
                        _DeviceIdentification.Add(new DataDictionary()
                        {
                            DataKey = ResourceProvider.GetString("Transmitter_longTag"),
                            DataValue = DeviceInfo.LongTag
                        });
                    }
                    _DeviceIdentification.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("TransModel"),
                        DataValue = DeviceInfo.TransmitterModel
                    });
                    _DeviceIdentification.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("TranSerialNum"),
                        DataValue = DeviceInfo.TransmitterSerialNumber
                    });
                    _DeviceIdentification.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("CPUniqueID"),
                        DataValue = MeterVerificationContext.Report.CPHartUniqueID
                    });
                    
                    // The tag property is set even when the tag row was skipped. The long tag has
                    // no ReportData property here.
                    _ReportDatas.TagKey = ResourceProvider.GetString("TransmitterTag");
                    _ReportDatas.TagValue = DeviceInfo.Tag;
                    _ReportDatas.ModelKey = ResourceProvider.GetString("TransModel");
                    _ReportDatas.ModelValue = DeviceInfo.TransmitterModel;
                    _ReportDatas.TransSerialNumberKey = ResourceProvider.GetString("TranSerialNum");
                    _ReportDatas.TransSerialNumberValue = DeviceInfo.TransmitterSerialNumber;
                    _ReportDatas.CPUniqeIDKey = ResourceProvider.GetString("CPUniqueID");
                    _ReportDatas.CPUniqeIDValue = MeterVerificationContext.Report.CPHartUniqueID;

                    _SensorIdentification.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("SensorModel"),
                        DataValue = DeviceInfo.SensorModel
                    });
                    _SensorIdentification.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("SensorSerialNum"),
                        DataValue = MeterVerificationContext.Report.SensorSerialNumber
                    });

                    _ReportDatas.SensorModelKey = ResourceProvider.GetString("SensorModel");
                    _ReportDatas.SensorModelValue = DeviceInfo.SensorModel;
                    _ReportDatas.SensorSerialNumberKey = ResourceProvider.GetString("SensorSerialNum");
                    _ReportDatas.SensorSerialNumberValue = MeterVerificationContext.Report.SensorSerialNumber;
                }
                //3 MV Data
                _MVDataLst = MeterVerificationContext.GetMVDataListForReport(MeterVerificationContext.Report.ID);

                //4 Sensor Operting Conditions
                _SensorConditions = new ObservableCollection<DataDictionary>();

               // None of these items gets a label or a fixed unit. SetReportDatasource therefore
               // takes the label from the variable definition, falling back to the item name, and
               // the unit from the item's unit variable. An item with blank data gets no row.
               string[] mvDataItemNames = { "MassFlowRate", "VolumeFlowRate", "Density", "Temperature", "External_PressureInput" };

                foreach (var mvDataItemName in mvDataItemNames)
                {
                    SetReportDatasource(mvDataItemName, "", "", ref _SensorConditions);
                }

                string temp = "";
                // A fixed unit from resources, used for the current zero here and for the factory
                // zero, K1 and K2 below. A non-empty unit makes SetReportDatasource skip the
                // device unit lookup.
                string staticUnit = ResourceProvider.GetString("MicroSecondUnit");
                // The label "CurrentZero" is used both as the row's resource key and to name the
                // CurrentZeroKey and CurrentZeroValue properties.
                SetReportDatasource("FlowSignalOffsetAtZeroFlow", "CurrentZero", staticUnit, ref _SensorConditions);

                string spptUnit = ResourceProvider.GetString("Percent");
                // The stiffness limit goes into the test definition table as a percentage, through
                // SetReportDatasourceFromValue.
                temp = GetData("StiffnessLimitSetpoint");
                if (!string.IsNullOrEmpty(temp))
                {
                    //sensor plugin returns value less than 1 
                    double speLimitval = Convert.ToDouble(temp);
                    speLimitval = speLimitval < 1 ? speLimitval * 100 : speLimitval;
                    string spptValue = speLimitval.ToString();
                    SetReportDatasourceFromValue(spptValue, "SpecLimit", spptUnit, ref _TestDefinition);
                }

                _TestConditions = new ObservableCollection<DataDictionary>();

                // ConfigChanged and ZeroChanged must read as boolean text such as "True" or
                // "False". Any other text makes Convert.ToBoolean throw, which skips the rest of
                // the build.
                temp = GetData("ConfigChanged");
                if (!string.IsNullOrEmpty(temp))
                {
                    string ConfigChangedValue = Convert.ToBoolean(temp) ? ResourceProvider.GetString("Yes") : ResourceProvider.GetString("No");

                    SetReportDatasourceFromValue(ConfigChangedValue, "ConfigurationChanged", "", ref _TestConditions);
                }

                temp = GetData("ZeroChanged");
                if (!string.IsNullOrEmpty(temp))
                {
                    string ZeroChangedValue = Convert.ToBoolean(temp) ? ResourceProvider.GetString("Yes") : ResourceProvider.GetString("No");

                    SetReportDatasourceFromValue(ZeroChangedValue, "ZeroChanged", "", ref _TestConditions);
                }

                //4 Test Result
                _MVTestResults = new ObservableCollection<DataDictionary>();

                // A true MVState shows Pass and a false one shows Fail. A missing state adds no
                // result row and leaves MVResultKey and MVResultValue unset.
                temp = GetData("MVState");
                if (!string.IsNullOrEmpty(temp))
                {
                    string mvTestStateValue = Convert.ToBoolean(temp) ? ResourceProvider.GetString("Pass") : ResourceProvider.GetString("Fail");
                    _MVTestResults.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("MeterVerification"),
                        DataValue = mvTestStateValue
                    });

                    _ReportDatas.MVResultKey = ResourceProvider.GetString("MeterVerification");
                    _ReportDatas.MVResultValue = mvTestStateValue;
                }

                // Online and offline reports differ here only in the label of the counter row;
                // both show the report's run number.
                if (IsOnlineMV)
                {
                    _MVTestResults.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("MVRunCounter"),
                        DataValue = MeterVerificationContext.Report.RunNumber.ToString()
                    });
                    _ReportDatas.RunCounterKey = ResourceProvider.GetString("MVRunCounter");
                }
                else
                {
                    _MVTestResults.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString("MeterVeriCounter"),
                        DataValue = MeterVerificationContext.Report.RunNumber.ToString()
                    });
                    _ReportDatas.RunCounterKey = ResourceProvider.GetString("MeterVeriCounter");
                }

                // Convert.ToString on a null nullable run number returns an empty string, so no
                // exception occurs here.
                RunNumber = Convert.ToString(MeterVerificationContext.Report.RunNumber);
                _ReportDatas.RunCounterValue = Convert.ToString(MeterVerificationContext.Report.RunNumber);

                //5 Flow Configurations
                string F_dampingUnit = ResourceProvider.GetString("Sec");
               
                    // Flow configuration rows. Flow damping and density damping both use the
                    // seconds unit text fetched above.
                    _FlowConfigurations = new ObservableCollection<DataDictionary>();
                    SetReportDatasource("FlowRateInternalDamping", "FlowDamping", F_dampingUnit, ref _FlowConfigurations);
                    SetReportDatasource("FlowCalFactor_Str10", "FlowCalibrationFactor", "", ref _FlowConfigurations);
                    SetReportDatasource("MassRateFactor", "MassFactor", "", ref _FlowConfigurations);
                    SetReportDatasource("DensityFactor", "DensityFactor", "", ref _FlowConfigurations);
                    SetReportDatasource("VolumeRateFactor", "VolumeFactor", "", ref _FlowConfigurations);
                    SetReportDatasource("FactoryFlowSignalOffsetAtZeroFlow", "FactoryZero", staticUnit, ref _FlowConfigurations);

                    //6 Density Configurations
                    _DensityConfigurations = new ObservableCollection<DataDictionary>();
                    string gramUnit = ResourceProvider.GetString("GramPerCm3Unit");

                    SetReportDatasource("DensityInternalDamping", "DensityDamping", F_dampingUnit, ref _DensityConfigurations);
                    SetReportDatasource("DensityCalConstant1", "K1", staticUnit, ref _DensityConfigurations);
                    SetReportDatasource("DensityCalConstant2", "K2", staticUnit, ref _DensityConfigurations);
                    SetReportDatasource("Density1", "D1", gramUnit, ref _DensityConfigurations);
                    SetReportDatasource("Density2", "D2", gramUnit, ref _DensityConfigurations);
                    // Load local report
                    RptViewer.LocalReport.EnableExternalImages = true;
                    // The data source names added below must match the dataset names in this
                    // report definition.
                    RptViewer.LocalReport.ReportEmbeddedResource = "MVSnapOnDB.MVReport.rdlc";
                    RptViewer.LocalReport.ReportPath = SnapOnApplication.Path + "\\MVReport.rdlc";
                    
                    RptViewer.ZoomMode = ZoomMode.PageWidth;
                    RptViewer.ShowFindControls = false;
                    // Each name string, exactly as written, binds one collection to a dataset in
                    // the report definition; renaming either side breaks that binding.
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
                    // The cast throws if the report timestamp is null. The long date and time
                    // strings follow the current thread culture, not the en-US Info field.
                    DateTime datetime = (DateTime)MeterVerificationContext.Report.DateTime;
                    string date = datetime.ToLongDateString();
                    string time = datetime.ToLongTimeString();
                    
                    // Online and offline reports use different resource keys for the main header.
                    string MainHeader = IsOnlineMV ? ResourceProvider.GetString("Meter_Verfication") : ResourceProvider.GetString("MeterVerification"); 
                    
                    RptViewer.LocalReport.SetParameters(new ReportParameter("MainHeader", MainHeader));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("MvReportDate", date));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("MvReportTime", time));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("Header2", ResourceProvider.GetString("StructualIntegrityMethod")));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("Note1", ResourceProvider.GetString("Convertmasstoair")));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("FooterNote", ResourceProvider.GetString("FooterNote1")));

                    //Label 
                    RptViewer.LocalReport.SetParameters(new ReportParameter("TransmitterIdentification", ResourceProvider.GetString("TransmitterIdentification")));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("SensorIdentification", ResourceProvider.GetString("SensorIdentification")));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("FlowConfiguration", ResourceProvider.GetString("FlowConfigurationScreen")));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("DensityConfiguration", ResourceProvider.GetString("Density_Configuration")));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("TestDefinition", ResourceProvider.GetString("TestDefinition")));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("SensorOperatingConditions", ResourceProvider.GetString("SensorOperatingConditions")));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("TestCondition", ResourceProvider.GetString("TestCondition")));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("MeterVerificationTestResults", ResourceProvider.GetString("MeterVerificationTestResults")));
                    RptViewer.LocalReport.SetParameters(new ReportParameter("CustomerSignature", ResourceProvider.GetString("CustomerSignature")));
                    SetNoteText();
                    string path = SnapOnApplication.Path;
               
                    // A null or empty image name selects MVChart.png and any other value selects
                    // MVReportChart.png, both in the application folder, given as file URIs.
                    string imgURI = string.IsNullOrEmpty(image) ? "file://" + path + "\\MVChart.png" : "file://" + path + "\\MVReportChart.png";

                // The viewer shows this file URI only because external images were enabled on the
                // local report above.
                RptViewer.LocalReport.SetParameters(new ReportParameter("ImgPath", imgURI));
                // Renders with all the data sources and parameters set above, so it has to stay
                // the last step.
                RptViewer.RefreshReport();
            }
            catch (Exception ex)
            {
                Log.Debug("Exception Caught in LoadMeterVerificationReport" + ex.ToString());
            }
        }

        /// <summary>
        /// Adds one row whose value the caller has already computed. It then sets the ReportData
        /// properties named itemName plus "Key" and itemName plus "Value". Example: itemName
        /// "SpecLimit" with value "50" sets SpecLimitKey to the resource text and SpecLimitValue to
        /// "50" plus a space plus the unit.
        /// </summary>
        internal void SetReportDatasourceFromValue(string value, string itemName, string staticUnit, ref ObservableCollection<DataDictionary> collection)
        {
            try
            {
                // An empty value adds no row, so the matching ReportData properties keep their
                // defaults.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                // When no unit is given, the row still ends in a trailing space, for example "Yes
                // ".
                string key = ResourceProvider.GetString(itemName);
                collection.Add(new DataDictionary()
                {
                    DataKey = key,
                    DataValue = value + " " + staticUnit
                });

                //update report data
                PropertyInfo propKeyReportData = this._ReportDatas.GetType().GetProperty(itemName + "Key");
                // If ReportData has no property with this name, GetProperty returns null and
                // SetValue throws. The exception is logged, but the row added above stays.
                PropertyInfo propValueReportData = this._ReportDatas.GetType().GetProperty(itemName + "Value");
                propKeyReportData.SetValue(this._ReportDatas, key, null);
                propValueReportData.SetValue(this._ReportDatas, value + " " + staticUnit, null);
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
        }

        /// <summary>
        /// Finds the data for itemName, picks a unit and a label, and adds one row. A unit passed
        /// by the caller wins; otherwise the unit code from the item's unit variable row is turned
        /// into text by GetUnitText. The label is the caller's, else the variable's label, else the
        /// item name. Both label and unit go through ResourceProvider.GetString again.
        /// </summary>
        internal void SetReportDatasource(string itemName, string label, string staticUnit, ref ObservableCollection<DataDictionary> collection)
        {
            try
            {
                var mvData = GetData(itemName);
                var unit = staticUnit;
                string value = "";
                var srcLabel = label;
                var variable = GetVariableDefinition(itemName);
                // The unit lookup runs before the blank data check. A unit row that is not an
                // integer makes Convert.ToInt32 throw, so this item gets no row.
                VariableDefinition unitItem = GetUnitDefinitionForItem(itemName);
                if (unitItem != null)
                {
                    MVData unitData = null;
                    if (_MVDataLst != null && _MVDataLst.Count > 0)
                    {
                        unitData =
                            _MVDataLst.Where(I => I.Name == unitItem.Name)
                                .FirstOrDefault();
                    }
                    if (unitData != null)
                    {
                        if (string.IsNullOrEmpty(unit))
                        {
                            unit = GetUnitText(unitItem, Convert.ToInt32(unitData.Value));
                        }
                    }
                }
                // Blank or whitespace data adds no row and sets no ReportData property.
                if (string.IsNullOrWhiteSpace(mvData))
                {
                    return;
                }
                value = mvData;

                if (string.IsNullOrEmpty(srcLabel))
                {
                    srcLabel = (variable != null && !string.IsNullOrEmpty(variable.Label)) ? variable.Label : itemName;
                }
                // For this item the key is the item's own resource text, but the values go to the
                // VolumeFlowRate properties of ReportData.
                if (itemName == "GSVRefVolumeFlowRate")
                {
                    collection.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString(itemName),
                        DataValue = value + " " + ResourceProvider.GetString(unit)
                    });
                    // update report data
                    PropertyInfo propKeyReportData = this._ReportDatas.GetType().GetProperty("VolumeFlowRateKey");
                    PropertyInfo propValueReportData = this._ReportDatas.GetType().GetProperty("VolumeFlowRateValue");
                    propKeyReportData.SetValue(this._ReportDatas, ResourceProvider.GetString(itemName), null);
                    propValueReportData.SetValue(this._ReportDatas, value + " " + ResourceProvider.GetString(unit), null);
                }
                else
                {
                    collection.Add(new DataDictionary()
                    {
                        DataKey = ResourceProvider.GetString(srcLabel),
                        DataValue = value + " " + ResourceProvider.GetString(unit)
                    });
                    // update report data
                    PropertyInfo propKeyReportData = this._ReportDatas.GetType().GetProperty(srcLabel + "Key");
                    // Properties are found by label plus "Key" and label plus "Value", so label
                    // "FlowDamping" maps to FlowDampingKey. A missing property throws, and the row
                    // added above stays.
                    PropertyInfo propValueReportData = this._ReportDatas.GetType().GetProperty(srcLabel + "Value");
                    propKeyReportData.SetValue(this._ReportDatas, ResourceProvider.GetString(srcLabel), null);
                    propValueReportData.SetValue(this._ReportDatas, value + " " + ResourceProvider.GetString(unit), null);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
        }

        /// <summary>
        /// Sets the notes heading and three titles, then three note texts whose resource keys
        /// depend on IsOnlineMV. Load must set IsOnlineMV before this runs.
        /// </summary>
        private void SetNoteText()
        {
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

        /// <summary>
        /// Returns the display text for one item from the first row with that Name. The value is
        /// converted to the type set in the item's variable definition and passed through its
        /// formatter. Without a definition or formatter, the raw value is formatted with the en-US
        /// culture. An item with no row gives an empty string.
        /// </summary>
        internal string GetData(string ItemName)
        {
            MVData rec = null;
            
            if (_MVDataLst != null && _MVDataLst.Count > 0)
            {
                rec = _MVDataLst.Where(I => I.Name == ItemName).FirstOrDefault();
            }
            if (rec != null)
            {
                var variableDef = GetVariableDefinition(ItemName);
                if (variableDef != null)
                {
                    object data;
                    // Converts the stored value into the variable's native type so that the
                    // formatter gets a typed value, not the stored form.
                    LanguageNeutralConvertor.ConvertValueToNativeType(variableDef.DataType, rec.Value, out data);
                    var item = variableDef;
                    var formatter = GetFormatter(item.Formatter);
                    if (formatter != null)
                    {
                        return formatter.Format(data, "");
                    }
                }
                // Also reached when the variable definition exists but its formatter could not be
                // resolved.
                return Convert.ToString(rec.Value, Info);
            }
            return "";
        }

        /// <summary>
        /// Finds a formatter definition by name in the formatter section, loads its type, creates
        /// an instance and initializes it. A new instance is made on every call. Any failure, such
        /// as an empty name or a missing definition, is logged and gives null; a type that is not
        /// an IValueFormatter also gives null.
        /// </summary>
        public IValueFormatter GetFormatter(string name)
        {
            try
            {
                Guard.StringNotNullOrEmpty(name, "name");
                Section section = ((Configuration)FDADeviceConfiguration).GetSection("formatterSection");
                FormatterDefinition definition = ((ConfigurationElement)section).GetElement(name) as FormatterDefinition;
                Type type = TypeLoader.LoadType(definition.Type);
                if (type != null)
                {
                    IValueFormatter formatter = Activator.CreateInstance(type) as IValueFormatter;
                    if (formatter != null)
                    {
                        formatter.Initialize();
                    }
                    return formatter;
                }
            }
            catch(Exception ex)
            {
                Log.Error("Terminal Image Could not found" + ex);
            }

            return null;
        }

        /// <summary>
        /// Turns a unit code into its label. The variable's Enum property names an enumeration,
        /// whose items are scanned for a numeric Value equal to the code. Example: code 3 returns
        /// the Label of the first item whose Value parses to 3. A missing piece or no match gives
        /// an empty string.
        /// </summary>
        public string GetUnitText(VariableDefinition unitDataItem, int unitCode)
        {
            Guard.ArgumentNotNull(unitCode, "unitCode");
            string str = "";
            if (unitDataItem != null)
            {
                PropertyDefinition element = ((ConfigurationElement)unitDataItem).GetElement("Enum") as PropertyDefinition;
                if (element != null)
                {
                    Section section2 = ((Configuration)FDADeviceConfiguration).GetSection("enumerationSection");
                    EnumerationDefinition definition2 = ((ConfigurationElement)section2).GetElement(element.Value) as EnumerationDefinition;
                    if (definition2 != null)
                    {
                        foreach (IConfigurationElement element3 in ((ConfigurationElement)definition2).Children)
                        {
                            EnumItemDefinition definition3 = (EnumItemDefinition)element3;
                            // Each item's Value is parsed with Convert.ToInt32, so a non-numeric
                            // item throws out of this method to its caller.
                            if (Convert.ToInt32(((ElementDefinition)definition3).Value) == unitCode)
                            {
                                str = definition3.Label;
                                break;
                            }
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Renders the current viewer content as PDF and writes it to Report.PDF inside the given
        /// folder, replacing any existing file. It returns false after logging any render or write
        /// failure, and true otherwise.
        /// </summary>
        public bool SaveReportToPDF(string filePath)
        {
            try
            {
                CultureInfo oldCI = CultureInfo.CurrentCulture;
                filePath += "\\Report.PDF";
                Warning[] warnings;
                string[] streamIds;
                string mimeType;
                string encoding;
                string extension;
                byte[] bytes = RptViewer.LocalReport.Render(
               "PDF", null, out mimeType, out encoding, out extension, out streamIds, out warnings);

                if (!string.IsNullOrEmpty(filePath))
                {
                    using (var fs = new FileStream(filePath, FileMode.Create))
                    {
                        fs.Write(bytes, 0, bytes.Length);
                        fs.Close();
                    }
                }
                Thread.CurrentThread.CurrentCulture = oldCI;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save report - Exception Captured", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the CSV template from the Repositories folder, binds _ReportDatas as the attribute
        /// "ReportData" and writes the result as UTF-16 text to Report.csv in the given folder.
        /// Only properties the last build set carry values. Failures are logged and not reported,
        /// so a caller cannot tell whether the file was written.
        /// </summary>
        public void ExportCSV(string filePath)
        {
            try
            {
                filePath += "\\Report.csv";

                using (var sw1 = new StreamWriter(filePath, false, Encoding.Unicode))
                {
                    using (StreamReader sr = new StreamReader(SnapOnApplication.GetAbsoultePath("Repositories\\MVReportTemplate.txt")))
                    {
                        StringTemplate template = new StringTemplate(sr.ReadToEnd());
                        template.SetAttribute("ReportData", this._ReportDatas);
                        string text = template.ToString();
                        sw1.Write(text);
                        sw1.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("ExportCSV Exception Captured", ex);
            }
        }

        /// <summary>
        /// Creates a 674 by 483 chart control and gives it, together with the context and shown
        /// report, to MVGraphSetting. The online or offline routine then processes the history. The
        /// chart control is disposed right after, while _GraphSettings is kept for later cleanup.
        /// </summary>
        private void UpdateTrendGraph(List<MVReport> reportCollection)
        {
            try
            {
                mvGraph = new Pego();
                mvGraph.Height = 483;
                mvGraph.Width = 674;
                _GraphSettings = new MVGraphSetting(mvGraph,ResourceProvider, FDADeviceConfiguration, MeterVerificationContext);
                _GraphSettings._MVReport = MeterVerificationContext.Report;
                _GraphSettings.IsOnlineMV = IsOnlineMV;
                if (IsOnlineMV)
                {
                    _GraphSettings.OnlineSupport(reportCollection);
                }
                else
                {
                    _GraphSettings.OfflineDevice(reportCollection);
                }
                mvGraph.Dispose();
            }
            catch(Exception ex)
            {
                Log.Error("Meter Verification Test result page UpdateView fuction error", ex);
            }
        }
        
        #region Button Click

        /// <summary>
        /// Keeps a resized GridView column between 120 and 180 wide. Example: dragging to 100 sets
        /// it back to 120, and dragging to 200 sets it to 180.
        /// </summary>
        private void GrdPreviousReports_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            System.Windows.Controls.Primitives.Thumb senderThumb = e.OriginalSource as System.Windows.Controls.Primitives.Thumb;

            System.Windows.Controls.GridViewColumnHeader dgch = senderThumb.TemplatedParent as System.Windows.Controls.GridViewColumnHeader;
            if (dgch != null)
            {
                if (dgch.Column.ActualWidth < 120)
                {
                    dgch.Column.Width = 120;
                }
                if (dgch.Column.ActualWidth > 180)
                {
                    dgch.Column.Width = 180;
                }
            }
        }
        
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Finds a variable definition by name in the variable section. An empty name or a missing
        /// section is logged and gives null; a found element of another type also gives null.
        /// </summary>
        public VariableDefinition GetVariableDefinition(string name)
        {
            try
            {
                Guard.StringNotNullOrEmpty(name, "name");
                Section section = ((Configuration)FDADeviceConfiguration).GetSection("variableSection");
                IConfigurationElement element = ((ConfigurationElement)section).GetElement(name);
                return element as VariableDefinition;
            }
            catch (Exception e)
            {
                Log.Error("Terminal Image Could not found" + e);
            }
            return null;
        }

        /// <summary>
        /// A two-step lookup: the item's "Unit" property holds the name of another variable, and
        /// that variable's data row stores the unit code. Returns that variable, or null when
        /// either step is missing.
        /// </summary>
        public VariableDefinition GetUnitDefinitionForItem(string name)
        {
            VariableDefinition item = GetVariableDefinition(name);
            if (item != null && ((ConfigurationElement)item).ContainsElement("Unit"))
            {
                PropertyDefinition element = ((ConfigurationElement)item).GetElement("Unit") as PropertyDefinition;
                if (element != null)
                {
                    return GetVariableDefinition(element.Value);
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the save dialog modally, owned by this window and given this window in its
        /// constructor.
        /// </summary>
        private void SaveReport_Click(object sender, RoutedEventArgs e)
        {
            SaveReport saveReport = new SaveReport(this);
            saveReport.Owner = this;
            saveReport.Title = ResourceProvider.GetString("SaveReport");
            saveReport.ShowDialog();
            saveReport = null;
        }

        #endregion

        /// <summary>
        /// Runs the managed cleanup, then registers the object for finalization again and forces a
        /// full garbage collection. The Unloaded handler calls it; a second call finds the fields
        /// already null.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.ReRegisterForFinalize(this);
            GC.Collect();
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposal)
        {
            // Releases the context, the chart control and the graph settings, and drops every data
            // reference. ResourceProvider, FDADeviceConfiguration and the context are null
            // afterwards, so a later load fails inside LoadReport's catch.
            if (disposal)
            {
                if (DeviceInfo != null)
                {
                    DeviceInfo = null;
                }
                if (TestInfo != null)
                {
                    TestInfo = null;
                }
                if (MeterVerificationContext != null)
                {
                    MeterVerificationContext.Dispose();
                    MeterVerificationContext = null;
                }                
                if (mvGraph != null)
                {
                    mvGraph.Dispose();
                    mvGraph = null;
                }
                if (_GraphSettings != null)
                {
                    _GraphSettings.Dispose();
                    _GraphSettings = null;
                }
                // A list is cleared and set to null only when it holds items; an empty list keeps
                // its reference.
                if (_MVDataLst != null && _MVDataLst.Count > 0)
                {
                    _MVDataLst.Clear();
                    _MVDataLst = null;
                }
                if (_AllReports != null && _AllReports.Count > 0)
                {
                    _AllReports.Clear();
                    _AllReports = null;
                }
                if (_ReportDatas != null)
                {
                    _ReportDatas = null;
                }
                ResourceProvider = null;
                FDADeviceConfiguration = null;
                // The same rule holds for every bound collection: only non-empty ones are cleared
                // and dropped.
                if (_TestInfoDataSet1!= null && _TestInfoDataSet1.Count>0)
                {
                    _TestInfoDataSet1.Clear();
                    _TestInfoDataSet1 = null;
                }
                if (_TestDefinition!=null && _TestDefinition.Count >0)
                {
                    _TestDefinition.Clear();
                    _TestDefinition = null;
                }
                if (_TestInfoDataSet2!=null && _TestInfoDataSet2.Count>0)
                {
                    _TestInfoDataSet2.Clear();
                    _TestInfoDataSet2 = null;
                }
                if (_DeviceIdentification!=null && _DeviceIdentification.Count>0)
                {
                    _DeviceIdentification.Clear();
                    _DeviceIdentification = null;
                }
                if (_SensorIdentification!=null && _SensorIdentification.Count>0)
                {
                    _SensorIdentification.Clear();
                    _SensorIdentification = null;
                }
                if (_SensorConditions!=null && _SensorConditions.Count>0)
                {
                    _SensorConditions.Clear();
                    _SensorConditions = null;
                }
                if (_FlowConfigurations!=null && _FlowConfigurations.Count>0)
                {
                    _FlowConfigurations.Clear();
                    _FlowConfigurations = null;
                }
                if (_DensityConfigurations!=null && _DensityConfigurations.Count>0)
                {
                    _DensityConfigurations.Clear();
                    _DensityConfigurations = null;
                }
                if (_TestConditions!=null && _TestConditions.Count>0)
                {
                    _TestConditions.Clear();
                    _TestConditions = null;
                }
                if (_MVTestResults != null && _MVTestResults.Count > 0)
                {
                    _MVTestResults.Clear();
                    _MVTestResults = null;
                }
                // Clears the culture's cached data and drops it, so any GetData call after Dispose
                // falls back to the current culture, because Convert.ToString accepts a null
                // format provider.
                if (Info != null)
                {
                    Info.ClearCachedData();
                    Info = null;
                }
            }
        }
    }
}
