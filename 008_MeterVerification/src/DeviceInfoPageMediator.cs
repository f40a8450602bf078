/*
 * Drives the device-information page of the meter verification wizard: it fills the page from the
 * device, shows a communication status while a background thread polls it, and copies run records
 * held in the device's data log into the local meter verification store. The constructor starts
 * the polling thread at once, Initialize sets the device name and tag fields, and AfterSubscribe
 * does the one-time work: it writes an audit entry, builds _DBData, reads static items, enables
 * Next and, for online verification, starts one of two sync threads. The sync threads and the
 * polling loop share the SyncCompleted and StopSync flags. When a sync finishes it aborts the
 * polling thread and hides the wait text.
 */
using MVSnapOnDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace MeterVerification
{
    using SOLRELIO;
    using SOLRELIO.Common;
    using SOLRELIO.Controls;
    using SOLRELIO.Data;
    using SOLRELIO.Client;
    using SOLRELIO.DeviceUI.Mediators;
    using SOLRELIO.Localization;
    using SOLRELIO.DortaTro;
    using SOLRELIO.UI;
    using MVSnapOnDB;

    /// <summary>
    /// Mediator for the <see cref="DeviceInfoPage"/> class
    /// </summary>
    public class DeviceInfoPageMediator : SOLRELIO.DeviceUI.Mediators.WidgetMediatorBase
    {
        /// <summary>
        /// History data-log accessor created in AfterSubscribe; both sync threads depend on it, so
        /// they must not run before it is assigned.
        /// </summary>
        MVHistoryDataLog _DBData;
        /// <summary>
        /// Records gathered by SyncGen5HistoryData; SyncDataThread collects into its own local list
        /// of the same name instead.
        /// </summary>
        List<MVReport> lstReport = new List<MVReport>();

        /// <summary>
        /// Wizard hosting this page, used to switch the Next button off in Initialize and back on
        /// in AfterSubscribe.
        /// </summary>
        IWizard _Wizard;
        /// <summary>
        /// Feature flags read once in the constructor; they choose the tag fields shown, whether
        /// the view-previous button is enabled early, and whether a sync thread is started.
        /// </summary>
        private bool IsOnlineMV;
        private bool Is8XX;
        private bool IsFFDevice;
        private bool IsHARTDevice;
        SnapOnDevice _Device;
        AMSDeviceIdentity _Identity;
        /// <summary>
        /// AfterSubscribe can be raised more than once, and this flag makes its body run only on
        /// the first call.
        /// </summary>
        Boolean _UpdatedOnce = false; //prevent multiple updates after subscription
        /// <summary>
        /// Both sync loops read StopSync before each entry, so setting it ends them early, and
        /// SyncDataThread then saves nothing. SyncCompleted is set at the end of a sync and changes
        /// how the polling loop treats the SyncDataWait text.
        /// </summary>
        public bool
                StopSync,
                SyncCompleted;
        /// <summary>
        /// Background loop that polls the communication status; HideCommunicationsStatus aborts it
        /// once a sync finishes.
        /// </summary>
        private System.Threading.Thread Communicationstatuscheck;

        public DeviceInfoPageMediator(string name, IWidgetController controller, WidgetDefinition widgetDefinition)
            : base(name, controller, widgetDefinition)
        {
            // The widget's device must be a SnapOnDevice with an AMSDeviceIdentity, because later
            // code dereferences both casts without a null check.
            _Device = _DeviceWidget.Device as SnapOnDevice;
            _Identity = _Device.Identity as AMSDeviceIdentity;
            _Wizard = _DeviceWidget.Widget as IWizard;
            IsOnlineMV = _Device.IsFeatureEnabled("IsOnlineMV");
            Is8XX = _Device.IsFeatureEnabled("Is8XX");
            IsFFDevice = _Device.IsFeatureEnabled("IsFFDevice");
            IsHARTDevice = _Device.IsFeatureEnabled("IsHARTDevice");
            // Polling begins here, before Initialize runs, so the loop looks up its status control
            // again on each pass until the page has created it.
            Communicationstatuscheck = new System.Threading.Thread(UpdateCommunicationStatus);
            Communicationstatuscheck.Start();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            // Next stays disabled from here until AfterSubscribe has finished its first-time
            // reads.
            _DeviceWidget.SetValue("DeviceName", _Device.DataSource.Identity.DeviceName);
            //Disable Next button
            _Wizard.SetButtonState(MethodPageButtonState.None);
            CustomizeTagField();
        }

        /// <summary>
        /// Polls every two seconds until App.Exit. Any exception is swallowed so that polling keeps
        /// going.
        /// </summary>
        private void UpdateCommunicationStatus()
        {
            SOLRELIO.Controls.StaticTextBlock communicationstatuscontrol = _DeviceWidget.GetControl("CommunicationStatusDevicePage") as SOLRELIO.Controls.StaticTextBlock;
            bool TurnOfflineMessageFlag = false;
            while (App.Exit == false)
            {
                try
                {
                    // The control may not exist when the thread starts, so the lookup is retried
                    // on each pass.
                    if (communicationstatuscontrol == null)
                        communicationstatuscontrol = _DeviceWidget.GetControl("CommunicationStatusDevicePage") as SOLRELIO.Controls.StaticTextBlock;

                   int commstatus = Device.DataSource.GetCommunicationStatus();
                    // When the status is 1, the status text is shown and the screen wait text is
                    // hidden. Before a sync completes, the sync wait text is also hidden and the
                    // flag records that it was hidden.
                    if (commstatus == 1)
                    {
                        if (communicationstatuscontrol != null)
                        {
                            communicationstatuscontrol.Visible = true;
                            this._DeviceWidget.HideControl(this._DeviceWidget.GetControl("ScreenWaitTxt"));

                            if (!SyncCompleted)
                            {
                                this._DeviceWidget.HideControl(this._DeviceWidget.GetControl("SyncDataWait"));
                                TurnOfflineMessageFlag = true;
                            }
                        }
                    }
                    else if (communicationstatuscontrol != null)
                    {
                        communicationstatuscontrol.Visible = false;
                       // if communication is down and ondemand data was not synced: display sync data    
                        if (TurnOfflineMessageFlag)                    
                        {
                                this._DeviceWidget.ShowControl(this._DeviceWidget.GetControl("SyncDataWait"));
                        }
                    }
                    System.Threading.Thread.Sleep(2000);
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// Chooses which tag field to show. HART devices lose the 32-character tag, and FF devices
        /// at software revision 7 or above lose the 8-character tag. FF devices below revision 7,
        /// for example revision 6, lose the long tag, get the short tag enabled and have it filled
        /// from the latest stored report, when one exists for this device ID and sensor serial
        /// number.
        /// </summary>
        public void CustomizeTagField()
        {
            if (IsHARTDevice)
            {
                
                //hide long tag textbox for hart
                _DeviceWidget.HideItem("LongTag_Str32");
            }
            if (IsFFDevice && Device.Identity.SoftwareRevision >= 7)
            {
                // hide short tag textbox for 2700 FF
                _DeviceWidget.HideItem("Tag_Str8");
            }
            if (IsFFDevice && Device.Identity.SoftwareRevision < 7)
            {
                _DeviceWidget.HideItem("LongTag_Str32");
                _DeviceWidget.EnableItem("Tag_Str8");
                //display previous tag for FF devices
                bool IsMVDataExists = App.MeterVerificationContext.ISMVDataExist(_Identity.DeviceID, _Identity.SensorSerialNumber);
                if (IsMVDataExists)
                {
                    MVReport report = App.MeterVerificationContext.GetLatestReport(_Identity.DeviceID, _Identity.SensorSerialNumber);
                    MVDeviceInfo devicedata = App.MeterVerificationContext.GetDeviceInfo(report);
                    _DeviceWidget.SetValue("Tag_Str8", devicedata.Tag);
                }
            }

        }

        /// <summary>
        /// Shows the previous zero value only for reports whose SourceType is null or anything
        /// other than OnDemand. Nothing is shown when the stored FlowSignalOffsetAtZeroFlow value
        /// is null or empty.
        /// </summary>
        public void SetPreviousZeroVal(MVReport mvReport)
        {
            if (mvReport.SourceType == null || mvReport.SourceType != (int)MVSourceType.OnDemand)
            {
                MVData mvdata = App.MeterVerificationContext.GetMVData(mvReport, "FlowSignalOffsetAtZeroFlow");
                if (!string.IsNullOrEmpty(mvdata.Value))
                {
                    _DeviceWidget.ShowControl(_DeviceWidget.GetControl("PrevTestZero"));
                    _DeviceWidget.SetUserValue("PrevTestZero", mvdata.Value);
                }
            }
        }
        /// <summary>
        /// Builds the combined flow calibration string for FF devices. FLOCAL1 goes through the
        /// device's Float formatter with the pattern 0.0000, and the plain string form of FLOCAL2
        /// is appended to it with no separator. Nothing is set if either item is missing or there
        /// is no formatter.
        /// </summary>
        public void SetFlowCalValfor2700FF(ItemValueResultCollection results)
        {
            //FlowCalFactor_String10 = FLOCAL1 + FLOCAL2 string item.
            if (results.Contains("FLOCAL1") && results.Contains("FLOCAL2"))
            {
                //FLOCAL1
                IValueFormatter formatter = _DeviceWidget.Device.GetFormatter("Float");
                if (formatter != null)
                {
                    string format = "0.0000";
                    string Flocal1 = formatter.Format(results["FLOCAL1"].Value, format);
                    //FLOCAL2
                    format = "0.00";
                    string Flocal2 = Convert.ToString(results["FLOCAL2"].Value);
                    _DeviceWidget.SetValue("FlowCalFactor_Str10", Flocal1 + Flocal2);
                }
            }
        }

        /// <summary>
        /// Called at the end of each sync thread. It hides the status text and then aborts the
        /// polling thread, so the status is no longer tracked after a sync. Exceptions are ignored.
        /// </summary>
        private void HideCommunicationsStatus()
        {
            try
            {
                SOLRELIO.Controls.StaticTextBlock communicationstatuscontrol = _DeviceWidget.GetControl("CommunicationStatusDevicePage") as SOLRELIO.Controls.StaticTextBlock;
                if (communicationstatuscontrol != null)
                {
                    communicationstatuscontrol.Visible = false;
                }
                Communicationstatuscheck.Abort();

            }
            catch (Exception)
            {
            }
        }        

        /// <summary>
        /// Any failure in the first block is swallowed, so the cursor reset, the Next button and
        /// the sync start still take place.
        /// </summary>
        public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
        {
            if (_UpdatedOnce)
                return;
            _UpdatedOnce = true;

            try
            {
                string mvlaunched = _DeviceWidget.ResourceProvider.GetString("MVLaunched");
                string pMessage = string.Format(mvlaunched, _Identity.DeviceName, _Identity.DeviceID, _Identity.SensorModel, _Identity.SensorSerialNumber);
                // Audit entry naming the device and sensor, built from the MVLaunched resource
                // format with four arguments in order: name, device ID, sensor model and sensor
                // serial number.
                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", pMessage);
                if (IsFFDevice)
                {
                    SetFlowCalValfor2700FF(eventArgs.Response.ResultCollection);
                }
                _DBData = new MVHistoryDataLog(App.MeterVerificationContext, Device, false);
                // A nonzero OnlineMaxRunNumber means an earlier run is already stored. That run's
                // report supplies the previous zero value. Outside online verification, the
                // view-previous button is enabled here, since no sync will run to enable it.
                if (_DBData.OnlineMaxRunNumber != 0)
                {
                    MVReport report = App.MeterVerificationContext.GetReport(_Identity.DeviceID, _Identity.SensorSerialNumber, _DBData.OnlineMaxRunNumber);
                    SetPreviousZeroVal(report);
                    if (!IsOnlineMV)
                    {
                        ButtonControl btnControl = _DeviceWidget.GetControl("ViewPreviousButtonResults") as ButtonControl;
                        btnControl.Enabled = true;
                    }

                }
                ReadStaticItems();
                
            }
            catch (Exception)
            {
            }
            //esc. at some cases restore cursor from infoPage in the begining.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate()
            {
                Mouse.OverrideCursor = Cursors.Arrow;
              
            });

            
            this._DeviceWidget.HideControl(this._DeviceWidget.GetControl("ScreenWaitTxt"));
            // Next is enabled before any sync finishes, so the user can move on while the data log
            // is still being copied.
            _Wizard.SetButtonState(MethodPageButtonState.NextEnabled);
            if (IsOnlineMV == true)
            {
                this._DeviceWidget.ShowControl(this._DeviceWidget.GetControl("SyncDataWait"));
                System.Threading.Thread threadSyncData = null;
                // Devices with type code 8006 use the Gen5 sync, which walks a circular log from
                // its last stored index. All other devices use index-based SyncDataThread.
                if (_Device.Identity.DeviceTypeCode == 8006)
                {
                    threadSyncData = new System.Threading.Thread(this.SyncGen5HistoryData);
                }
                else
                {
                    threadSyncData = new System.Threading.Thread(this.SyncDataThread);
                }
                // A fresh GUID makes each sync thread's name unique.
                threadSyncData.Name = "SynchornizeMVDataThread:" + Guid.NewGuid().ToString();
                threadSyncData.Start();
            }

            Log.Debug("AfterSubscribe Stop");
        }

        /// <summary>
        /// Registers a bindable item for each of the six names before the read, so that every
        /// SetValue below has a target. The items are read in one batch and each returned value is
        /// copied to the widget.
        /// </summary>
        private void ReadStaticItems()
        {
            SOLRELIO.Data.ItemCollection members = new SOLRELIO.Data.ItemCollection();
            members.Add(new SOLRELIO.Data.Item("DensityTemperatureCoefficient"));
            members.Add(new SOLRELIO.Data.Item("DensityFDCalibration"));
            members.Add(new SOLRELIO.Data.Item("FlowSignalOffsetAtZeroFlow"));
            members.Add(new SOLRELIO.Data.Item("DensityValueForFDCal"));
            members.Add(new SOLRELIO.Data.Item("PressureCorrectionFactorForFlow"));
            members.Add(new SOLRELIO.Data.Item("PressureCorrectionFactorForDensity"));
            
            foreach (SOLRELIO.Data.Item data in members)
            {
                _DeviceWidget.GetOrCreateBindableDataItem(data.Name);
            }

            ItemValueResultCollection results;
            DiagnosticInfoCollection diagnostics;

            _Device.Read(new OperationContext(), members, out results, out diagnostics);
            foreach (ItemValueResult data in results)
            {
                _DeviceWidget.SetValue(data.Name,data.Value);
            }
        
        }

        /// <summary>
        /// Reads data-log entries 0 to 19 in turn until StopSync, App.Exit, a bad status from
        /// SetDataLogIndex, an entry flagged IsReportExists, or run number 0. FF devices wait three
        /// seconds before each read.
        /// </summary>
        private void SyncDataThread()
        {
            AMSDeviceIdentity mIdentity = _Device.Identity as AMSDeviceIdentity;
            try
            {
                List<MVReport> lstReport = new List<MVReport>();
                StaticTextBlock lblSyncDataWait = _DeviceWidget.GetControl("SyncDataWait") as StaticTextBlock;

                string strResourceString = _DeviceWidget.ResourceProvider.GetString("SyncData");
                int runSync = 0;
                for (int i = 0; i < 20 && ( !StopSync && !App.Exit); i++)
                {

                    StatusCode status = _DBData.SetDataLogIndex(i);

                    if (!StatusCode.IsGood(status))
                        break;
                    if (IsFFDevice)
                    {
                        System.Threading.Thread.Sleep(3000);
                    }
                    MVReport repRecord = _DBData.SyncData();
                    repRecord.AMSTag = mIdentity.AMSTag;
                    if (_DBData.IsReportExists || _DBData.RunNumber == 0)
                        break;
                    // The progress total is fixed on the first entry. For example, RunNumber 35
                    // with OnlineMaxRunNumber 30 gives 5 to sync. With OnlineMaxRunNumber 0 the
                    // total is 35, which is capped at 20.
                    if (i == 0)
                    {
                        runSync = _DBData.RunNumber;
                        int OnlineMaxRunNumber = _DBData.OnlineMaxRunNumber;
                        if (OnlineMaxRunNumber < runSync && OnlineMaxRunNumber > 0)
                            runSync = runSync - OnlineMaxRunNumber;
                        if (runSync > 20)
                            runSync = 20;
                    }
                    // Only records that carry both CPHartUniqueID and SensorSerialNumber are kept.
                    // The label then shows entry i + 1 of runSync.
                    if (repRecord.CPHartUniqueID != null && repRecord.SensorSerialNumber != null)
                    {
                        lstReport.Add(repRecord);
                        lblSyncDataWait.SetLabelText(string.Format(strResourceString, i + 1, runSync));
                    }
                }
                //Save synced datalog data
                if (lstReport.Count > 0 && !StopSync)
                {
                    // Records are saved in ascending run number, whatever order the log returned
                    // them in. Each report is added before its MVDeviceInfo, which links to it
                    // through repRecord.ID, and the context is saved once per report.
                    List<MVReport> orderedlist = lstReport.OrderBy(Run => Convert.ToInt32(Run.RunNumber)).ToList();
                    foreach (MVReport repRecord in orderedlist)
                    {
                        repRecord.SourceType = (int)MVSourceType.OnDemand;
                        App.MeterVerificationContext.AddReport(repRecord);
                        var DeviceData = new MVDeviceInfo();
                        DeviceData.ReportID = repRecord.ID;
                        DeviceData.TransmitterRevision = mIdentity.SoftwareRevision;
                        DeviceData.TransmitterModel = mIdentity.DeviceName;
                        DeviceData.TransmitterSerialNumber = Convert.ToString(_DeviceWidget.GetValue("FinalAssemblyNumber"));
                        // Trailing spaces are trimmed from the sensor type here but not in the
                        // Gen5 path.
                        DeviceData.SensorModel = Convert.ToString(_DeviceWidget.GetValue("SensorType_Str16")).TrimEnd();
                        DeviceData.Tag = Convert.ToString(_DeviceWidget.GetValue("Tag_Str8"));
                        App.MeterVerificationContext.AddDeviceInfo(DeviceData);
                        App.MeterVerificationContext.Save();
                    }
                }
                // The button is enabled if the last entry read had a run number or anything was
                // synced.
                if (_DBData.RunNumber != 0 || lstReport.Count > 0)
                {
                    ButtonControl btnControl = _DeviceWidget.GetControl("ViewPreviousButtonResults") as ButtonControl;
                    btnControl.Enabled = true;
                }
                _DeviceWidget.HideControl(_DeviceWidget.GetControl("SyncDataWait"));
                this.HideCommunicationsStatus();
                // This thread is started only when IsOnlineMV is set, so the log index is reset to
                // 0 when the sync ends.
                if (IsOnlineMV == true) _DBData.SetDataLogIndex(0);
                // Once this is set, a later status of 1 no longer hides the sync wait text in the
                // polling loop.
                SyncCompleted = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Walks the circular 20-entry log backward from LastMVRunIndexNumber, waits one second
        /// after each index change, and saves the collected records like SyncDataThread does. At
        /// the end it restores the index that was first read.
        /// </summary>
        private void SyncGen5HistoryData()
        {
            try
            {
            AMSDeviceIdentity mIdentity = _Device.Identity as AMSDeviceIdentity;
            SOLRELIO.Controls.StaticTextBlock lblSyncDataWait = this._DeviceWidget.GetControl("SyncDataWait") as SOLRELIO.Controls.StaticTextBlock;
            string strResourceString = this._DeviceWidget.ResourceProvider.GetString("SyncData");
            ushort LastLogNoStored = _Device.ReadValue<UInt16>("LastMVRunIndexNumber");
            ushort LastLognum = LastLogNoStored;
            int runSync = 0;
            int MaxDataLogEntries = 20; //20 for 8600
            // Index trace: with LastLognum 2, count takes the values 2, 1 and 0. Decrementing the
            // ushort past 0 wraps to 65535, which is reset to 19, so the next count is 19. A start
            // of 23 gives (20 + 23) % 20 = 3.
            for (int LogCount = 0; LogCount < 20; LogCount++)
            {
                if (StopSync || App.Exit)
                    break;
                //20 mV runs are available
                int count = (MaxDataLogEntries + LastLognum) % MaxDataLogEntries;
                LastLognum--;
                if (LastLognum == 65535)
                    LastLognum = 19;
                MVReport repRecord;
                _DBData.SetDataLogIndex(count);
                System.Threading.Thread.Sleep(1000);
                repRecord = _DBData.SyncGen5Data();
                if (LogCount == 0)
                {
                    runSync = _DBData.RunNumber;
                    int OnlineMaxRunNumber = _DBData.OnlineMaxRunNumber;
                    if (OnlineMaxRunNumber < runSync && OnlineMaxRunNumber > 0)
                        runSync = runSync - OnlineMaxRunNumber;
                    if (runSync > MaxDataLogEntries)
                        runSync = MaxDataLogEntries;
                }
                // The IsReportExists and run-number stops are checked after runSync is computed,
                // so the total is set even when the first entry ends the loop.
                if (_DBData.IsReportExists)
                    break;
                int runNumber = Convert.ToInt32(repRecord.RunNumber);
                if (runNumber == 0)
                    break;
                if (repRecord.CPHartUniqueID != null && repRecord.SensorSerialNumber != null)
                {
                    lstReport.Add(repRecord);
                    lblSyncDataWait.SetLabelText(string.Format(strResourceString, LogCount + 1, runSync));
                }
            }
            //Save synced datalog data
            if (lstReport.Count > 0)
            {
                string FinalAssemblyNumber = "";
                // A failed read of FinalAssemblyNumber is only logged, and the sync goes on.
                try
                {
                    FinalAssemblyNumber = _Device.ReadValue<String>("FinalAssemblyNumber");
                }
                catch (Exception ex)
                {
                    Log.Error("Exception Captured", ex);
                }
                List<MVReport> orderedlist = lstReport.OrderBy(Run => Convert.ToInt32(Run.RunNumber)).ToList();
                foreach (MVReport repRecord in orderedlist)
                {
                    repRecord.SourceType = (int)MVSourceType.OnDemand;
                    App.MeterVerificationContext.AddReport(repRecord);
                    var DeviceData = new MVDeviceInfo();
                    DeviceData.ReportID = repRecord.ID;
                    DeviceData.TransmitterRevision = mIdentity.SoftwareRevision;
                    DeviceData.TransmitterModel = mIdentity.DeviceName;
                    DeviceData.TransmitterSerialNumber = Convert.ToString(_DeviceWidget.GetValue("FinalAssemblyNumber"));
                    DeviceData.SensorModel = Convert.ToString(_DeviceWidget.GetValue("SensorType_Str16"));
                    DeviceData.Tag = Convert.ToString(_DeviceWidget.GetValue("Tag_Str8"));
                    App.MeterVerificationContext.AddDeviceInfo(DeviceData);
                    App.MeterVerificationContext.Save();
                }

            }
            if (_DBData.RunNumber != 0 || lstReport.Count > 0)
            {
                SOLRELIO.Controls.ButtonControl btnControl = this._DeviceWidget.GetControl("ViewPreviousButtonResults") as SOLRELIO.Controls.ButtonControl;
                btnControl.Enabled = true;
            }
            _DeviceWidget.HideControl(_DeviceWidget.GetControl("SyncDataWait"));
            this.HideCommunicationsStatus();
            // Restores the log index read at the start, so the device is left pointing at its last
            // stored run.
            _DBData.SetDataLogIndex(LastLogNoStored);
            SyncCompleted = true;
            }
            catch (Exception ex)
            {
                // Any failure ends the sync without setting SyncCompleted or hiding the wait text,
                // and is only logged.
                Log.Error("Exception Captured", ex);
            }
        }
    }
}
