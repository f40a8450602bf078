/*
 * Runs one scheduled meter verification on a single device, on a thread of its own. Start launches
 * Run. Run checks the scheduler and trigger, connects through the scheduler service, checks the
 * connected device and its feature key, and writes the start items. It then polls algorithm
 * progress and result items in a state loop until the run passes, fails or is aborted, or
 * communication is lost. On a pass, fail or device abort, the report, test, device, data and
 * history rows are written to the verification context, and a pass or fail also produces a report
 * file. For fieldbus devices the diagnostic block target mode is saved before it is forced and
 * written back at the end, while every path through Run signals WorkCompleteEvent when it ends.
 */
using System;
using System.Threading;
using PelvatoMV;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.Configuration;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using MVSnapOnDB;

namespace SOLRELIO.DortaTro.Service
{
    /// <summary>
    /// A SnapOnTask whose Start hands the whole verification to a new thread. Stop, Pause and
    /// Resume only return true and have no effect on a Run that is already going.
    /// </summary>
    internal class MVTaskExecuter : SnapOnTask, IDisposable
    {
        /// <summary>
        /// One static logger, shared by every instance, named by a fixed string.
        /// </summary>
        private static readonly NLog.Logger Log = NLog.LogManager.GetLogger("MVTaskExecuter");

        /// <summary>
        /// Run walks Idle, then Started, then InProgress. GetMVResultStatus maps the device's abort
        /// and stiffness items onto InProgress, Passed, Failed, ManualAbort or DeviceAbort, and
        /// answers Idle when its read fails or the items match no rule.
        /// </summary>
        private enum MVState
        {
            Idle = 0,
            Started,
            InProgress,
            Completed,
            Passed,
            Failed,
            ManualAbort,
            DeviceAbort
        }

        /// <summary>
        /// Created by Start and exposed through WorkerThread, so it is null until Start has been
        /// called.
        /// </summary>
        private Thread _TaskThread;
        /// <summary>
        /// The task definition cast from TaskDefinition at the top of Run; null when the task is
        /// not a meter verification definition.
        /// </summary>
        private MeterVerificationTaskDefinition MVDefinition;
        /// <summary>
        /// Set in IsDeviceConnected from Device.Identity and filled there with serial numbers,
        /// tags, device ID and feature key. CollectMVData and GetOrCreateFolderPath read it later.
        /// </summary>
        private AMSDeviceIdentity Identity;
        /// <summary>
        /// Holds a value of AppConstants.MVStatusCodes. It must be set before UpdateTaskStatus,
        /// SendMail or GetMVResultMsg run, because each of them reads it.
        /// </summary>
        private int MVTaskStatusCode;
        private SnapOnDevice Device;
        /// <summary>
        /// Filled by Service.Connect. An empty or whitespace value means the connection failed;
        /// otherwise it is the key for GetDevice and Disconnect.
        /// </summary>
        private string ConnnectionID = string.Empty;
        private MVReport _Report;
        private SchedulerService Service;
        /// <summary>
        /// Created with the instance. It collects the report, test info, device info, data rows and
        /// history rows until Save writes them, and is disposed in Dispose.
        /// </summary>
        private MeterVerificationContext MeterVerificationContext = new MeterVerificationContext();
        private AuditTrail _AuditTrail;
        private string NetWorkName;
        /// <summary>
        /// Current state of the polling loop in Run; CollectMVData also reads it to store whether
        /// the run passed.
        /// </summary>
        private MVState _MVState = MVState.Idle;
        /// <summary>
        /// Both hold the last values read by GetMVResultStatus; _AbortCode later picks the abort
        /// reason and recommendation texts in GetMVResultMsg.
        /// </summary>
        private int _AbortCode = 0;
        private int _AbortState = 0;
        private int _RunNumber = 0;
        /// <summary>
        /// Created in UpdateDatabase just before CollectMVData uses it to read the run's logged
        /// data.
        /// </summary>
        private MVHistoryDataLog _SyncLiveData;
        /// <summary>
        /// Set from the device feature after the device checks. It chooses between the data log
        /// items and the validation counter, and sets the report's IsOffline to its opposite.
        /// </summary>
        private bool IsOnlineMV = false;
        /// <summary>
        /// This class never sets IsZeroChanged or IsConfigChanged, so CollectMVData stores them as
        /// the strings False in the ZeroChanged and ConfigChanged rows.
        /// </summary>
        private bool IsZeroChanged = false;
        private bool IsConfigChanged = false;
        private bool Is8XX = false;
        /// <summary>
        /// Target mode saved by SetDiagnosticTargetModeToOOS. The starting value of 128 makes
        /// ResetDiagnosticTargetModeToOOS write nothing.
        /// </summary>
        private int _FFTargetMode = 128;
        /// <summary>
        /// Fixed en-US culture used by AddDataItem, so stored numbers use a period whatever the
        /// service machine's culture is; 0.04 is stored as "0.04", never "0,04".
        /// </summary>
        private System.Globalization.CultureInfo Info = new System.Globalization.CultureInfo("en-US");

        /// <summary>
        /// Null until Start runs; afterwards it is the thread of the most recent run.
        /// </summary>
        public Thread WorkerThread
        {
            get
            {
                return _TaskThread;
            }
        }

        /// <summary>
        /// Manual-reset event: Start clears it and Run sets it when it ends, so a waiter blocks
        /// until the verification is over. It stays signalled until the next Start.
        /// </summary>
        public ManualResetEvent WorkCompleteEvent = new ManualResetEvent(false);

        /// <summary>
        /// Initializes a new instance of the <see cref="MVTaskExecuter"/> class.
        /// </summary>
        public MVTaskExecuter()
        {
        }

        /// <summary>
        /// Starts the task.
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            // Cleared before the new thread exists, so a waiter cannot mistake the signal left by
            // an earlier run for the end of this one.
            WorkCompleteEvent.Reset();
            _TaskThread = new Thread(this.Run);
            // SetApartmentState must be called before the thread is started. Start returns true at
            // once, so the outcome is only known through the event and the stored status.
            _TaskThread.SetApartmentState(ApartmentState.STA);
            _TaskThread.Start();
            return true;
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        /// <returns></returns>
        public override bool Stop()
        {
            return true;
        }

        /// <summary>
        /// Pauses this instance.
        /// </summary>
        /// <returns></returns>
        public override bool Pause()
        {
            return true;
        }

        /// <summary>
        /// Resumes this instance.
        /// </summary>
        /// <returns></returns>
        public override bool Resume()
        {
            return true;
        }

        /// <summary>
        /// Compares the task definition's protocol with "hart", ignoring case, so "HART" and "Hart"
        /// both match; Protocol must not be null.
        /// </summary>
        private bool IsHARTDevice()
        {
            if (MVDefinition.AMSDeviceInfo.Protocol.Equals("hart", StringComparison.InvariantCultureIgnoreCase))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Only "ff" in any letter case matches. Any other protocol makes both this and
        /// IsHARTDevice false, and the HART and fieldbus branches are skipped.
        /// </summary>
        private bool IsFFDevice()
        {
            if (MVDefinition.AMSDeviceInfo.Protocol.Equals("ff", StringComparison.InvariantCultureIgnoreCase))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads the diagnostic block's target mode, keeps it in _FFTargetMode and writes 128 only
        /// when bit 128 is not already set. It returns false when the read or the write fails, and
        /// the caller then stops before writing the start items.
        /// </summary>
        private bool SetDiagnosticTargetModeToOOS()
        {
            string errorMsg = "";
            object val;
            StatusCode stts = Device.Read("FFBlockModeTarget", out val);

            if (!StatusCode.IsGood(stts))
            {
                Log.Error("Failed to read FFBlockModeTarget Item");
                return false;
            }
            // The read value is kept even when no write follows, because
            // ResetDiagnosticTargetModeToOOS decides from it alone.
            _FFTargetMode = Convert.ToInt16(val);

            // Example: a saved mode of 8 gives 8 & 128 = 0, so 128 is written. A saved mode of 136
            // gives 128, so nothing is written, yet 136 is later written back unchanged by the
            // reset.
            int temp = _FFTargetMode;
            temp &= 128;
            bool OOSMode = temp == 128;
            if (!OOSMode)
            {
                // The whole value 128 is written, so any other bits of the old target are cleared
                // until the reset restores them.
                stts = Device.Write("FFBlockModeTarget", 128);
                if (!StatusCode.IsGood(stts))
                {
                    Log.Error("Failed to write FFBlockModeTarget to OOS mode");

                    errorMsg = Service.ResourceProvider.GetString("FailedDiagnosticBlockToOOS");
                    _AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", errorMsg);
                    return false;
                }
                // This audit event is written only when a write was actually made; an already
                // matching mode produces no event.
                errorMsg = Service.ResourceProvider.GetString("DiagBlockOOS");
                _AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", errorMsg);
            }

            return true;
        }

        #region IDisposable Members

        /// <summary>
        /// Called at the end of Run and of SetTaskErrorActions. Afterwards Service, Device, the
        /// context and the audit trail are null, so no other member may be used on this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the context and audit trail, clears the identity and drops the other
        /// references; the device connection itself is ended by Service.Disconnect before this
        /// runs.
        /// </summary>
        protected virtual void Dispose(bool isdisposable)
        {
            //only dispose managed resources
            if (isdisposable)
            {
                // The definition is the scheduler's stored task (or the group's entry): it is let go,
                // not disposed, so its settings stay for the next run and the task file.
                if (MVDefinition != null)
                {
                    MVDefinition = null;
                }
                // The context is disposed and then nulled, so any later UpdateDatabase or
                // UpdateTaskStatus call on this instance would fail.
                if (MeterVerificationContext != null)
                {
                    MeterVerificationContext.Dispose();
                    MeterVerificationContext = null;
                }
                // Clear is called only when the identity has entries; the reference is dropped
                // further down in every case.
                if (Identity != null && Identity.Count > 0)
                {
                    Identity.Clear();
                    Identity = null;
                }
                if (_AuditTrail != null)
                {
                    _AuditTrail.Dispose();
                    _AuditTrail = null;
                }
                Device = null;
                _Report = null;
                Info = null;
                Service = null;
                Identity = null;
                ConnnectionID = string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Writes the saved target mode back to the diagnostic block. It is called after a failed
        /// start on a fieldbus device and, through SetMVCompletedActions, after each loop outcome
        /// on an ff-protocol task. It returns false only when that write fails.
        /// </summary>
        public bool ResetDiagnosticTargetModeToOOS()
        {
            string errorMsg = "";

            // Nothing is written back when the saved mode was exactly 128, because no change was
            // made in that case. The field starts at 128, so nothing is written back when
            // SetDiagnosticTargetModeToOOS has not read a value.
            if (_FFTargetMode != 128)
            {
                // Example: with 8 saved, 8 is written back, undoing the 128 written at start.
                StatusCode stts = Device.Write("FFBlockModeTarget", _FFTargetMode);
                if (!StatusCode.IsGood(stts))
                {
                    Log.Error("Failed to write FFBlockModeTarget to Auto mode");

                    errorMsg = Service.ResourceProvider.GetString("FailedAutomaticMode");
                    _AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", errorMsg);
                    return false;
                }

                errorMsg = Service.ResourceProvider.GetString("DiagnosticBlockReset");
                _AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", errorMsg);
            }
            return true;
        }

        /// <summary>
        /// Starts the meter verification.
        /// </summary>
        /// <returns></returns>
        private bool StartMeterVerification()
        {
            // Both values stay 0 when MVOutputType matches none of the three cases in the switch,
            // and those zeros are then written as they are.
            int outputsensors = 0;
            int outputstatus = 0;
            bool isfieldbus = Device.IsFeatureEnabled("IsFFDevice");

            // MVOutputType is stored as a number in the definition and is cast here; the cast
            // itself does not check that the number is a defined member.
            AppConstants.MVOutputState output = (AppConstants.MVOutputState)MVDefinition.MVOutputType;
            switch (output)
            {
                // Freezing output and DA enables verification for PV and sensors with a normal
                // output status.
                case AppConstants.MVOutputState.FreezeOutputAndDA:
                    outputsensors = (int)AppConstants.OutputSensors.PVAndSensors;
                    outputstatus = (int)AppConstants.OutputStatus.Normal;
                    break;
                // Normal output enables PV only with a normal output status.
                case AppConstants.MVOutputState.NormalOutput:
                    outputsensors = (int)AppConstants.OutputSensors.PVOnly;
                    outputstatus = (int)AppConstants.OutputStatus.Normal;
                    break;
                // Freezing output alone enables PV only with a frozen output status.
                case AppConstants.MVOutputState.FreezeOutput:
                    outputsensors = (int)AppConstants.OutputSensors.PVOnly;
                    outputstatus = (int)AppConstants.OutputStatus.Freeze;
                    break;
            }

            ItemValueCollection vals = new ItemValueCollection();
            // HART devices get three items in one batch: the enable value, a fixed stiffness limit
            // of 0.04 and the output status.
            if (IsHARTDevice())
            {
                vals.Add(new ItemValue("EnableFCFVerification", outputsensors));
                //used a constant .04 for stiffness limit
                vals.Add(new ItemValue("StiffnessLimitSetpoint", 0.04));
                vals.Add(new ItemValue("OutputStateDuringFCFV", outputstatus));
            }
            // The fieldbus check uses the device feature flag, while IsHARTDevice uses the task's
            // protocol string, so the two blocks are decided from different sources.
            if (isfieldbus)
            {
                // With FreezeOutputAndDA a fieldbus device only gets EnableFRFVerification, and
                // its diagnostic block mode is left alone. The other output types write status and
                // FCF enable and force the block mode first.
                if (output == AppConstants.MVOutputState.FreezeOutputAndDA)
                {
                    vals.Add(new ItemValue("EnableFRFVerification", outputsensors));
                }
                else
                {
                    vals.Add(new ItemValue("OutputStateDuringFCFV", outputstatus));
                    vals.Add(new ItemValue("EnableFCFVerification", outputsensors));

                    // The block mode is forced before the batched write. If forcing fails, the
                    // method returns before any start item is written.
                    if (!SetDiagnosticTargetModeToOOS())
                        return false;
                }
            }

            ItemResultCollection results = null;
            DiagnosticInfoCollection diagnostics = null;
            // All collected items go out in one write. Only the overall status is checked here;
            // the per-item results are not inspected.
            StatusCode stts = Device.Write(new OperationContext(), vals, out results, out diagnostics);
            var currentDevice = Device.Identity as AMSDeviceIdentity;

            string msg = "";
            // On failure two audit events are written, one with fixed English text and one
            // localized, and fieldbus devices get their saved block mode written back.
            if (!StatusCode.IsGood(stts))
            {
                Log.Error("Failed to start Meter Verification!");
                _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", "Failed to start Meter Verification: " + currentDevice.AMSTag);
                msg = Service.ResourceProvider.GetString("MVFailedToStart") + ": " + currentDevice.AMSTag;
                _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", msg);
                // For FreezeOutputAndDA the mode was never changed, _FFTargetMode is still 128,
                // and the reset writes nothing.
                if (isfieldbus)
                    ResetDiagnosticTargetModeToOOS();

                return false;
            }
            msg = Service.ResourceProvider.GetString("MVStarted");
            _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", msg);
            Log.Debug("Meter Verification started!");
            return true;
        }

        /// <summary>
        /// A failed or empty read returns 0, the same value as no progress, so the polling loop
        /// treats a lost read as progress not yet started or already finished.
        /// </summary>
        private int ReadAlgorithmProgress()
        {
            object val = null;
            StatusCode stts = Device.Read("AlgorithmProgress", out val);
            if (val == null || !StatusCode.IsGood(stts))
            {
                Log.Error("Failed to Read AlgorithmProgress!!");
                return 0;
            }
            return Convert.ToInt16(val);
        }

        /// <summary>
        /// Resolves the scheduler service, builds named connection properties from the task's
        /// device info and connects. It returns false without setting a status code when the
        /// service or definition is missing.
        /// </summary>
        private bool ConnectToService()
        {
            Service = Global.Container.Resolve<SchedulerService>();
            if (Service == null)
                return false;
            if (MVDefinition == null)
                return false;

            NamedProperties extraConnectionProps = new NamedProperties();

            // CONNECTION_TYPE is set only for hart and ff; any other protocol connects with the
            // remaining properties alone.
            if (MVDefinition.AMSDeviceInfo.Protocol.Equals("hart", StringComparison.InvariantCultureIgnoreCase))
            {
                extraConnectionProps["CONNECTION_TYPE"] = "solrelio.SnapOn.Hart";
            }
            else if (MVDefinition.AMSDeviceInfo.Protocol.Equals("ff", StringComparison.InvariantCultureIgnoreCase))
            {
                extraConnectionProps["CONNECTION_TYPE"] = "solrelio.SnapOn.Fieldbus";
            }
            extraConnectionProps["Protocol"] = MVDefinition.AMSDeviceInfo.Protocol;
            extraConnectionProps["AMSTag"] = MVDefinition.AMSDeviceInfo.AMSTag;
            extraConnectionProps["AMSDeviceID"] = MVDefinition.AMSDeviceInfo.AMSId;
            extraConnectionProps["VENDOR_NAME"] = MVDefinition.AMSDeviceInfo.Manufacturer;
            extraConnectionProps["DEVICE_NAME"] = MVDefinition.AMSDeviceInfo.DevType;
            extraConnectionProps["VERSION"] = MVDefinition.AMSDeviceInfo.DevRev;
            extraConnectionProps["PlantServerName"] = MVDefinition.AMSDeviceInfo.PlantServer;
            // The service takes the properties in their string form, so every value is added
            // before ToString is called.
            string exp_str = extraConnectionProps.ToString();
            Service.Connect(new WcfOperationContext(), exp_str, out ConnnectionID);

            // Only an empty or whitespace ID counts as a failed connection; any other value is
            // used as the device key.
            if (string.IsNullOrWhiteSpace(ConnnectionID))
            {
                MVTaskStatusCode = (int)AppConstants.MVStatusCodes.DeviceFailedToConnect;  
                return false;
            }
            return true;
        }

        /// <summary>
        /// The checks run in a set order: connected, matching, features read, verification enabled,
        /// core supported. IsDeviceConnected fills the FeatureKey that IsMeterVerificationEnabled
        /// masks, and ReadFeatures must come before any IsFeatureEnabled call. Each failure sets
        /// its own status code, except a null Device, which leaves the code unchanged.
        /// </summary>
        private bool UpdateDeviceInformation()
        {
            if (Device == null)
                return false;
            if (!IsDeviceConnected())
            {
                MVTaskStatusCode = (int)AppConstants.MVStatusCodes.DeviceNotConnected;  //error task not completed
                return false;
            }

            if(!IsDeviceMatching())
            {
                MVTaskStatusCode = (int)AppConstants.MVStatusCodes.DeviceNotMatch;
                return false;
            }

            Device.ReadFeatures();
            if (!IsMeterVerificationEnabled())
            {
                MVTaskStatusCode = (int)AppConstants.MVStatusCodes.MVNotEnbled;  //error task not completed
                return false;
            }
            // Cores that are not 8XX are accepted only when the attached core reports the 700
            // device type code. A failed read of this value counts as an unsupported core.
            if (Device.IsFeatureEnabled("IsNot8XX"))
            {
                ItemValueResult val = null;
                DiagnosticInfo diag = null;
                Device.Read(new OperationContext(), new Item("DeviceTypeCodeForAttachedCore"), out val, out diag);
                // A missing result gives core 0, which never equals the 700 code, so the task
                // stops with UnSupportedCore.
                int core = val == null ? 0 : Convert.ToInt16(val.Value);
                if (core != (int)AppConstants.Core.Device700)
                {
                    MVTaskStatusCode = (int)AppConstants.MVStatusCodes.UnSupportedCore;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// First reads DeviceTypeCode alone; a failed read, an empty value or the value 0 means no
        /// device. It then reads the validity group and copies its values into Identity.
        /// </summary>
        private bool IsDeviceConnected()
        {
            //Indentify command
            Item dtcItem = new Item("DeviceTypeCode");
            ItemValueResult dtcResult = null;
            DiagnosticInfo info = null;
            StatusCode stts = Device.Read(new OperationContext(), dtcItem, out dtcResult, out info);
            if (StatusCode.IsGood(stts) && dtcResult != null && dtcResult.Value != null)
            {
                int type = Convert.ToInt32(dtcResult.Value);
                if (type == 0)
                    return false;
            }
            else
                return false;

            ItemCollection items = null;

            // RXi cores keep their validity values in a group with a different name; every other
            // core uses DeviceValidityVars.
            if (Device.Identity.DeviceTypeCode == (int)AppConstants.COREDEVICETYPE.CORE_RXi)
                items = Device.GetItemCollectionFromGroup("Device_5700Analog_ValidityVars");
            else
                items = Device.GetItemCollectionFromGroup("DeviceValidityVars");

            ItemValueResultCollection results = null;
            DiagnosticInfoCollection diagnostics = null;
            // This cast does not copy the object, so every field set below also changes the
            // device's own identity that later steps read.
            Identity = (AMSDeviceIdentity)Device.Identity;
            // Any exception while reading or converting the group values is caught, and the method
            // still returns true, with Identity holding only the fields set before the exception.
            try
            {
                Device.Read(new OperationContext(), items, out results, out diagnostics);

                int valuecode = Convert.ToInt32(results["DeviceTypeCode"].Value);
                if (valuecode == 0)
                    return false;

                Identity.SensorSerialNumber = Convert.ToString(results["SensorSerialNumber"].Value);
                if (Device.Identity.DeviceTypeCode != (int)AppConstants.COREDEVICETYPE.CORE_RXi)
                {
                    Identity.FeatureKey = Convert.ToInt32(results["FeatureKeyCode"].Value);
                }
                else
                {
                    // RXi cores build the feature key from two license values. Example: permanent
                    // 0 and evaluation 48 give 48 & 16 = 16, so FeatureKey becomes 2048, and the
                    // HART mask of 2048 in IsMeterVerificationEnabled then reports it as enabled.
                    uint permanent = 0;
                    uint evalTime = 0;
                    if (results["FeatureKeyCodePermanentLicense"].Value != null)
                    {
                        permanent = Convert.ToUInt32(results["FeatureKeyCodePermanentLicense"].Value);
                    }
                    if (results["FeatureKeyCodeLicense"].Value != null)
                    {
                        evalTime = Convert.ToUInt32(results["FeatureKeyCodeLicense"].Value);
                    }
                    if ((permanent & 16u) != 0 || (evalTime & 16u) != 0)
                    {
                        Identity.FeatureKey = 2048;
                    }
                    else
                    {
                        Identity.FeatureKey = 0;
                    }
                }

                int sysSoftVersion = Convert.ToInt32(results["TransmitterSoftwareRevision"].Value);
                if (results["Tag_Str8"].Value != null)
                {
                    Identity.DeviceTag = Convert.ToString(results["Tag_Str8"].Value);
                }
                if (results["LongTag_Str32"].Value != null)
                {
                    Identity.LongTag = Convert.ToString(results["LongTag_Str32"].Value);
                }

                // The device ID comes from the 700 item when it has a value; otherwise the general
                // DeviceID item is used.
                if (results["700HartDevID_700"].Value != null)
                {
                    Identity.DeviceID = Convert.ToString(results["700HartDevID_700"].Value);

                }
                else
                {
                    Identity.DeviceID = Convert.ToString(results["DeviceID"].Value);
                }

                // Contains is checked first because the item may be absent from the group. For 700
                // and 2240 cores with the event config output board, the device name is replaced
                // by a fixed text.
                if (results.Contains("OutputOptionBoard") && results["OutputOptionBoard"].Value != null)
                {
                    var output = Convert.ToUInt16(results["OutputOptionBoard"].Value);
                    if ((Identity.DeviceTypeCode == (int)PelvatoMV.AppConstants.COREDEVICETYPE.CORE_700
                        || Identity.DeviceTypeCode == (int)AppConstants.COREDEVICETYPE.CORE_2240)
                        && output == (int)PelvatoMV.AppConstants.Output.EventConfigOutput)
                    {
                        Identity.DeviceName = "2500 Config I/O";
                    }
                }
                Identity.TransmitterSerialNumber = Convert.ToString(results["FinalAssemblyNumber"].Value);
                // Convert.ToString turns a null value into an empty string, so Trim does not fail
                // when the sensor type is missing.
                Identity.SensorModel = Convert.ToString(results["SensorType_Str16"].Value).Trim();
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Parses a device type code from the task's stored AMSId and lower-cased protocol and
        /// compares it with the connected device's code. A task pointing at a device of another
        /// type stops with DeviceNotMatch.
        /// </summary>
        private bool IsDeviceMatching()
        {
            var currentDevice = Device.Identity as AMSDeviceIdentity;
            var deviceType = Service.ParseAndGetDeviceTypeCode(MVDefinition.AMSDeviceInfo.AMSId, MVDefinition.AMSDeviceInfo.Protocol.ToLower());

            if (deviceType == currentDevice.DeviceTypeCode)
                return true;
            return false;
        }

        /// <summary>
        /// Determines whether [is meter verification enabled].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is meter verification enabled]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsMeterVerificationEnabled()
        {
            bool Result = false;
            var mvDevice = (Device.Identity as AMSDeviceIdentity);

            // The type comes from the connected device's identity, not from the task's Protocol
            // string.
            if (mvDevice.DeviceType.ToLower() == "hart")
            {
                mvDevice.FeatureKey = mvDevice.FeatureKey & 2048;
            }
            else if (mvDevice.DeviceType.ToLower() == "ff")
            {
                if (Device.IsFeatureEnabled("IsITKDevice"))
                    mvDevice.FeatureKey = mvDevice.FeatureKey & 4096;
                else
                    mvDevice.FeatureKey = mvDevice.FeatureKey & 16;
            }
            Result = !(mvDevice.FeatureKey == 0);
            return Result;
        }


        /// <summary>
        /// Setting an already signalled manual-reset event has no further effect, so early returns
        /// in Run that set it before the finally block signal the same single completion.
        /// </summary>
        private void SetThreadExitEvent()
        {
            this.WorkCompleteEvent.Set();
        }


        /// <summary>
        /// Thread body started by Start. Each failed check sets a status code, runs
        /// SetTaskErrorActions and returns; otherwise it polls the device and handles the outcome.
        /// Exceptions are logged rather than left to escape the thread.
        /// </summary>
        public void Run()
        {
            Log.Debug("Task is started");
            try
            {
                Service = Global.Container.Resolve<SchedulerService>();
                // The scheduler is given the current task definition before any check, whatever
                // the outcome of the run.
                Service.UpdateTask(this.TaskDefinition as SnapOnTaskDefinition);
                MVDefinition = this.TaskDefinition as MeterVerificationTaskDefinition;

                if (MVDefinition != null)
                {
                    // Every status message passes -1 as the percentage; only the InProgress state
                    // passes a real value.
                    Service.MVProgressUpdate(MVDefinition, "Waiting to start Meter Verification...", -1, 0);
                    Log.Debug("Waiting to start Meter Verification...");
                }

                // With the scheduler switched off, the task records SchedulerNotEnabled and stops
                // before any device connection.
                if (!Service.IsSchedulerEnabled)
                {
                    MVTaskStatusCode = (int)AppConstants.MVStatusCodes.SchedulerNotEnabled;
                    SetTaskErrorActions();
                    this.SetThreadExitEvent();
                    return;
                }

                //trigger time expired
                if (MVDefinition.Trigger != null && MVDefinition.Trigger.IsDueInPast)
                {
                    MVTaskStatusCode = (int)AppConstants.MVStatusCodes.TaskTimeExpired;
                    SetTaskErrorActions();
                    this.SetThreadExitEvent();
                    return;
                }

                bool Result = ConnectToService();
                if (!Result)
                {
                    SetTaskErrorActions();
                    Log.Debug("ConnecToService() failed!");
                    this.SetThreadExitEvent();
                    return;
                }

                // The device object is looked up by the connection ID that ConnectToService
                // returned.
                Device = Service.GetDevice(ConnnectionID) as SnapOnDevice;

                Service.MVProgressUpdate(MVDefinition, "Starting Meter Verification...", -1, 0);

                Result = UpdateDeviceInformation();
                if (!Result)
                {
                    SetTaskErrorActions();
                    Log.Debug("Update Device Information failed!");
                    this.SetThreadExitEvent();
                    return;
                }

                // The audit trail is created only after the device checks pass, so failures before
                // this point write no audit events, and SetTaskErrorActions does not use it.
                _AuditTrail = new AuditTrail(Device.Identity as AMSDeviceIdentity);
                // These flags are read after ReadFeatures in UpdateDeviceInformation, so they
                // reflect the connected device's features.
                IsOnlineMV = Device.IsFeatureEnabled("IsOnlineMV");
                Is8XX = Device.IsFeatureEnabled("Is8XX");

                Service.MVProgressUpdate(MVDefinition, "Starting Meter Verification...", -1, 0);
                Log.Debug("Starting Meter Verification...");

                Result = StartMeterVerification();
                if (!Result)
                {
                    MVTaskStatusCode = (int)AppConstants.MVStatusCodes.MVFailedToStart;
                    SetTaskErrorActions();
                    Log.Debug("Start Meter Verification failed!!!");
                    this.SetThreadExitEvent();
                    return;
                }

                // state_progress counts zero progress reads in the Started state;
                // mvPercentProgress holds the last percentage read.
                _MVState = MVState.Idle;
                int state_progress = 0;
                int mvPercentProgress = 0;

                var currentDevice = Device.Identity as AMSDeviceIdentity;
                bool FF_Diag_Block_SetToOOS = true;

                // The loop exits through the Passed, Failed, ManualAbort or DeviceAbort states,
                // or from Idle when communication with the device is lost. There is no timeout.
                while (FF_Diag_Block_SetToOOS)
                {
                    switch (_MVState)
                    {
                        // Idle moves to Started, but a communication status of 1 ends the loop at
                        // once. The check after the loop then records CommFailure.
                        case MVState.Idle:
                            _MVState = MVState.Started;
                            if (Device.DataSource.GetCommunicationStatus() == 1)
                                FF_Diag_Block_SetToOOS = false;
                            break;
                        // Waits 6 seconds before each progress read. Example: zero reads move the
                        // counter 0, 1, 2, 3, so the fourth zero read asks GetMVResultStatus. The
                        // counter then resets and rises again, so later checks fall on every third
                        // zero read. A result of Idle sends the loop back through the
                        // communication check.
                        case MVState.Started:
                            Thread.Sleep(6000);
                            var dev_progress = ReadAlgorithmProgress();
                            if (dev_progress > 0)
                            {
                                _MVState = MVState.InProgress;
                                state_progress = 0;//reset counter
                                Log.Debug("MV Progress -" + dev_progress);
                            }
                            else
                            {
                                if (state_progress > 2)
                                {
                                    _MVState = GetMVResultStatus();
                                    state_progress = 0;
                                }
                                Log.Debug("Starting Meter Verification..." + state_progress);
                                state_progress++;
                            }
                            break;
                        // A nonzero percentage is reported and read again after 2 seconds. Zero,
                        // which is also what a failed read gives, waits 3 seconds and asks
                        // GetMVResultStatus; a Run_State result keeps the loop here.
                        case MVState.InProgress:
                            mvPercentProgress = ReadAlgorithmProgress();
                            if (mvPercentProgress == 0)
                            {
                                Thread.Sleep(3000);
                                _MVState = GetMVResultStatus();
                                Log.Debug("MV State -" + _MVState);
                            }
                            else
                            {
                                Service.MVProgressUpdate(MVDefinition, Service.ResourceProvider.GetString("MVInProgress"), mvPercentProgress, 0);
                                Log.Debug("MV Progress -" + mvPercentProgress);
                                Thread.Sleep(2000);
                            }
                            break;
                        // The status code is set before UpdateDatabase, so the history row written
                        // there carries MVPassed. The block mode is then restored, the report file
                        // saved and the audit event written.
                        case MVState.Passed:
                            MVTaskStatusCode = (int)AppConstants.MVStatusCodes.MVPassed;
                            UpdateDatabase();
                            SetMVCompletedActions();
                            SaveReport();
                            FF_Diag_Block_SetToOOS = false;
                            string msg = Service.ResourceProvider.GetString("MVPassed") + ": " + currentDevice.AMSTag;
                            _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", msg);
                            break;
                        // Like Passed, but with MVFailed; the audit event is written before the
                        // report file here.
                        case MVState.Failed:
                            MVTaskStatusCode = (int)AppConstants.MVStatusCodes.MVFailed;
							UpdateDatabase();
                            SetMVCompletedActions();
                            string failMsg = Service.ResourceProvider.GetString("MVFailed") + ": " + currentDevice.AMSTag;
                            _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", failMsg);
                            SaveReport();
                            FF_Diag_Block_SetToOOS = false;
                            break;
                        // A user abort restores the block mode and writes an audit event, but
                        // writes no database rows and no report.
                        case MVState.ManualAbort:
                            MVTaskStatusCode = (int)AppConstants.MVStatusCodes.MVAbortedByUser;
                            SetMVCompletedActions();
                            FF_Diag_Block_SetToOOS = false;
                            string msgManualAbort = Service.ResourceProvider.GetString("MVAborted") + ": " + currentDevice.AMSTag;
                            _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", msgManualAbort);
                            break;
                        case MVState.DeviceAbort:
                            // A device abort is stored in the database, but no report is saved.
                            // The diagnostic block mode is written back. A manual abort saves
                            // nothing at all.
                            MVTaskStatusCode = (int)AppConstants.MVStatusCodes.MVAbortedByDevice;
                            SetMVCompletedActions();
							UpdateDatabase();
                            FF_Diag_Block_SetToOOS = false;
                            break;
                        default:
                            Thread.Sleep(100);
                            break;
                    }
                }

                //Update taskID result as comm failure if MV is cancelled due to comm failure
                if (Device.DataSource.GetCommunicationStatus() == 1)
                {
                    MVTaskStatusCode = (int)AppConstants.MVStatusCodes.CommFailure;
                }

                // For a device abort, GetMVResultMsg builds the reason and recommendation text;
                // other codes map straight to their result text.
                Service.MVProgressUpdate(MVDefinition, GetMVResultMsg(), -1, 0);

                // Mail goes out once here for loop outcomes; the error paths send theirs from
                // SetTaskErrorActions.
                SendMail();

                // A daily trigger with the one-shot disabled interval is removed from the
                // scheduler after a 3 second pause, and the task list shown is refreshed.
                if (MVDefinition.Trigger is TriggerSettingsDaily)
                {
                    TriggerSettingsDaily trigger = this.MVDefinition.Trigger as TriggerSettingsDaily;

                    if (trigger.Interval == (int)AppConstants.MVTriggerIntervals.Occurence_Once_Status_Disabled)
                    {
                        Thread.Sleep(3000);
                        Service.RemoveTask(MVDefinition.ID);
                        Service.MVCurrentTabRefresh(Service.GetTasksList());
                    }
                }

                // Disconnect must come before Dispose, because Dispose drops the Service reference
                // and the connection ID.
                Service.Disconnect(ConnnectionID);

                Dispose();
            }
            catch (Exception ex)
            {
                // A nested try keeps an exception raised during the error actions from escaping
                // the thread; in .NET, an unhandled exception on a thread ends the whole process.
                Log.Debug("Exception at StartTask :", ex);
                try
                {
                    if (MVDefinition != null)
                        SetTaskErrorActions();
                }
                catch (Exception cleanupEx)
                {
                    Log.Debug("Exception at StartTask :", cleanupEx);
                }
            }
            finally
            {
                // Runs on every exit, including the early returns, so a waiter on
                // WorkCompleteEvent is always released.
                this.SetThreadExitEvent();
            }
        }

        /// <summary>
        /// Reads the abort code, state at abort and both stiffness counters in one batch; RXi cores
        /// read a differently named abort item. The later checks override the earlier ones, and the
        /// default is Idle.
        /// </summary>
        private MVState GetMVResultStatus()
        {
            MVState cur_state = MVState.Idle;

            ItemCollection coll = new ItemCollection();
            if (Device.Identity.DeviceTypeCode == (int)AppConstants.COREDEVICETYPE.CORE_RXi)
                coll.Add(new Item("FCFVDatalog_AbortCode"));
            else
                coll.Add(new Item("AbortCode"));
            coll.Add(new Item("StateAtAbort"));
            coll.Add(new Item("StiffnessOutOfLimitsLPO"));
            coll.Add(new Item("StiffnessOutOfLimitsRPO"));
            ItemValueResultCollection results = null;
            DiagnosticInfoCollection diags = null;
            // If this batch read fails, Idle is returned, and the Started or InProgress state in
            // Run treats that as no result yet.
            StatusCode stts = Device.Read(new OperationContext(), coll, out results, out diags);
            if (!StatusCode.IsGood(stts))
            {
                Log.Error("Failed to read MV result status items!!");
                return cur_state;
            }

            // Convert.ToInt16 turns a null value into 0, so a missing item counts as no abort or
            // no out-of-limit count.
            if (Device.Identity.DeviceTypeCode == (int)AppConstants.COREDEVICETYPE.CORE_RXi)
                _AbortCode = Convert.ToInt16(results["FCFVDatalog_AbortCode"].Value);
            else
                _AbortCode = Convert.ToInt16(results["AbortCode"].Value);
            _AbortState = Convert.ToInt16(results["StateAtAbort"].Value);
            int lpoFailCnt = Convert.ToInt16(results["StiffnessOutOfLimitsLPO"].Value);
            int rpoFailCnt = Convert.ToInt16(results["StiffnessOutOfLimitsRPO"].Value);

            // Abort code 0 with the run state means the algorithm is still running.
            if (_AbortCode == 0 && _AbortState == (int)PelvatoMV.AppConstants.StateAtAbort.Run_State)
                cur_state = MVState.InProgress;
            // Example: abort code 0, complete state, LPO 0 and RPO 2 give Failed; 0 and 0 give
            // Passed. RXi uses the sum and other cores test both counts for zero, which agree for
            // counts that are not negative.
            if (_AbortCode == 0 && _AbortState == (int)PelvatoMV.AppConstants.StateAtAbort.Complete_State)
            {
                if (Device.Identity.DeviceTypeCode == (int)AppConstants.COREDEVICETYPE.CORE_RXi)
                {
                    if (lpoFailCnt + rpoFailCnt > 0)
                        cur_state = MVState.Failed;
                    else
                        cur_state = MVState.Passed;
                }
                else
                {
                    if (lpoFailCnt == 0 & rpoFailCnt == 0)
                        cur_state = MVState.Passed;
                    else
                        cur_state = MVState.Failed;
                }
            }
            // The user abort code gives ManualAbort whatever the state. Any other positive code
            // gives DeviceAbort, and a negative code matches no rule.
            if (_AbortCode == (int)AppConstants.AbortCode.User_Abort)
                cur_state = MVState.ManualAbort;
            if (_AbortCode > 0 && _AbortCode != (int)AppConstants.AbortCode.User_Abort)
                cur_state = MVState.DeviceAbort;

            return cur_state;
        }

        /// <summary>
        /// With online verification it first points the data log at an index, 0 for non-RXi cores
        /// and the last run index for RXi, then reads the logged run number. Otherwise it reads the
        /// validation counter. An empty read returns 0.
        /// </summary>
        private int ReadRunCounter()
        {
            object val = null;
            if (IsOnlineMV)
            {
                if (Device.Identity.DeviceTypeCode != (int)AppConstants.COREDEVICETYPE.CORE_RXi)
                {
                    SetDataLogIndex(0);
                }
                else
                {
                    int maxnumber = Device.ReadValue<int>("LastMVRunIndexNumber");
                    SetDataLogIndex(maxnumber);
                }
            }
            Device.Read(IsOnlineMV ? "FCFVDatalog_RunNumber" : "FCFValidationCounter", out val);
            if (val == null)
            {
                return 0;
            }
            return Convert.ToInt16(val);
        }

        /// <summary>
        /// This function will set the Data Log index for FCF Run Number
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public StatusCode SetDataLogIndex(int index)
        {
            StatusCode stts = StatusCode.Good;
            try
            {
                stts = Device.Write("FCFVDatalog_Index", index);
            }
            catch (Exception ex)
            {
                Log.Error("unable to SetDataLogIndex", ex);
            }
            return stts;
        }

        /// <summary>
        /// Updates the database.
        /// </summary>
        /// <returns></returns>
        private bool UpdateDatabase()
        {
            Service.MVProgressUpdate(MVDefinition, Service.ResourceProvider.GetString("savingMVData"), -1, 0);
            _SyncLiveData = new MVHistoryDataLog(MeterVerificationContext, Device, true);

            try
            {
                _Report = CreateMVReport();

                AddTestInfo();
                AddDeviceInfo();
                CollectMVData();
                UpdateTaskStatus();

                MeterVerificationContext.AddReport(_Report);
                MeterVerificationContext.Save();
                // Runs after Save, with the report just stored.
                MeterVerificationContext.DuplicateMVReportDeleteonExist(_Report);

                string msg = Service.ResourceProvider.GetString("DataSavedToDatabase");
                _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", msg);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save Data to DB", ex);
                string msg = Service.ResourceProvider.GetString("DataFailedToSaveDB");
                _AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", msg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one history row from the task name, last trigger time, ID, group and the current
        /// status code. With no definition an empty row is still added, and the caller's Save
        /// writes it.
        /// </summary>
        private void UpdateTaskStatus()
        {
            MVSchedulerHistory schedulerHistory = new MVSchedulerHistory();
            if (MVDefinition != null)
            {
                schedulerHistory.AMSTag = MVDefinition.Name;
                schedulerHistory.TaskRunTime = MVDefinition.Trigger.LastTriggerTime;
                schedulerHistory.TaskID = MVDefinition.ID;
                schedulerHistory.TaskStatusCode = MVTaskStatusCode;
                schedulerHistory.TaskGroupName = this.GroupName;
            }
            MeterVerificationContext.AddMVSchedulerTaskStatusInfo(schedulerHistory);
            schedulerHistory = null;
        }

        /// <summary>
        /// Error path shared by the checks in Run: it shows the result text, records task history,
        /// saves, mails, removes one-shot tasks, disconnects and disposes. It ends by disposing, so
        /// callers must use nothing else on the instance after it.
        /// </summary>
        private void SetTaskErrorActions()
        {
            string resultcode = TaskResultCodes.GetResult(MVTaskStatusCode);

            this.Service.MVProgressUpdate(MVDefinition, TaskResultCodes.GetResult(MVTaskStatusCode), -1, 0);
            UpdateTaskStatus();
            // On error paths only the task history is saved, and no report row is created. A
            // failed save is logged and the error actions go on.
            try
            {
                // Only the history row is pending at this point, because UpdateDatabase has not
                // run, so no report row is created on error paths.
                MeterVerificationContext.Save();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to save Data to DB", ex);
            }

            SendMail();

            if (MVDefinition.Trigger is TriggerSettingsDaily)
            {
                TriggerSettingsDaily trigger = this.MVDefinition.Trigger as TriggerSettingsDaily;

                if (trigger.Interval == (int)AppConstants.MVTriggerIntervals.Occurence_Once_Status_Disabled)
                {
                    Thread.Sleep(3000);
                    Service.RemoveTask(MVDefinition.ID);
                    Service.MVCurrentTabRefresh(Service.GetTasksList());
                }
            }

            // When the connection failed, ConnnectionID is still the empty string passed here.
            Service.Disconnect(ConnnectionID);
            Dispose();
        }

        /// <summary>
        /// Fills the localized mail template with seven values: tag, device type, revision, test
        /// name, test note, last trigger time and the result message. Without test info, name and
        /// note are empty strings.
        /// </summary>
        private void SendMail()
        {
            string MW_Test_Name = (this.MVDefinition.MeterVerificationTestInfo == null) ? "" : this.MVDefinition.MeterVerificationTestInfo.TestName;
            string MW_Test_Note = (this.MVDefinition.MeterVerificationTestInfo == null) ? "" : this.MVDefinition.MeterVerificationTestInfo.TestNote;
            string msg = string.Format(Service.ResourceProvider.GetString("MVEmailReportDeviceInfoMsg"), MVDefinition.AMSDeviceInfo.AMSTag,
                 MVDefinition.AMSDeviceInfo.DevType, MVDefinition.AMSDeviceInfo.DevRev, MW_Test_Name, MW_Test_Note, MVDefinition.Trigger.LastTriggerTime.ToString(), GetMVResultMsg());
            Service.SendMail(MVDefinition, MVTaskStatusCode, msg, false);
        }

        /// <summary>
        /// Maps the status code to its result text. A device abort is replaced by a formatted
        /// message holding the abort reason and recommendation, looked up in the device's
        /// enumerations by the abort code as a string. That case also sends the plain result text
        /// as a progress update.
        /// </summary>
        private string GetMVResultMsg()
        {
            AppConstants.MVStatusCodes mvResult = (AppConstants.MVStatusCodes)MVTaskStatusCode;
            string resultcode = TaskResultCodes.GetResult(MVTaskStatusCode);

            if (mvResult == AppConstants.MVStatusCodes.MVAbortedByDevice)
            {
                string abortreason = GetEnumStringForCode("AbortCodeMessage", _AbortCode.ToString());
                string abortcorrection = GetEnumStringForCode("AbortCodeCorrectionMessage", _AbortCode.ToString());
                resultcode = string.Format(Service.ResourceProvider.GetString("Scheduler_Aborted_Msg"), Service.ResourceProvider.GetString("Abort_Text"), Service.ResourceProvider.GetString("Reason_Label"),
                   abortreason, Service.ResourceProvider.GetString("Recommendation_Label"), abortcorrection);

                Service.MVProgressUpdate(MVDefinition, TaskResultCodes.GetResult(MVTaskStatusCode), -1, 0);
            }
            return resultcode;
        }

        /// <summary>
        /// Returns an empty string when the device has no configuration or the enumeration is
        /// missing, Unknown when no item matches the code, and otherwise the localized label of the
        /// matching item.
        /// </summary>
        public string GetEnumStringForCode(string enumname, string code)
        {
            string result = "";
            if (Device.FDADeviceConfiguration != null)
            {
                EnumerationDefinition enumdefinition = Device.FDADeviceConfiguration.GetEnumeration(enumname);
                if (enumdefinition != null)
                {
                    EnumItemDefinition enumitem = enumdefinition.GetItemMatchingValue(code) as EnumItemDefinition;
                    if (enumitem != null)
                    {
                        result = this.Service.ResourceProvider.GetString(enumitem.Label);
                    }
                    else
                    {
                        result = "Unknown";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills the test info row for the current report. The task's customer info is used
        /// whenever it is present, even with empty fields; when it is missing, the global settings'
        /// customer info is used if it exists.
        /// </summary>
        private void AddTestInfo()
        {
            MVTestInfo testinfo = new MVTestInfo();
            testinfo.ReportID = this._Report.ID;
            bool emptyCustomerInfo = true;
            if (this.MVDefinition.MeterVerificationCustomerInfo != null)
            {
                emptyCustomerInfo = false;
                testinfo.InstrumentOwner = this.MVDefinition.MeterVerificationCustomerInfo.InstrumentOwner;
                testinfo.Company = this.MVDefinition.MeterVerificationCustomerInfo.CompanyName;
                testinfo.Telephone = this.MVDefinition.MeterVerificationCustomerInfo.ContactNumber;
                testinfo.TestedBy = this.MVDefinition.MeterVerificationCustomerInfo.ContactName;
            }
            else if (string.IsNullOrWhiteSpace(Convert.ToString(testinfo.InstrumentOwner)) && string.IsNullOrWhiteSpace(Convert.ToString(testinfo.Company)) &&
                string.IsNullOrWhiteSpace(Convert.ToString(testinfo.Telephone)) && string.IsNullOrWhiteSpace(Convert.ToString(testinfo.TestedBy)))
            {
                emptyCustomerInfo = true;
            }
            else
            {
                emptyCustomerInfo = true;
            }
            if (emptyCustomerInfo) //if one of the managed value fails, take global settings
            {
                GlobalSettingsDefinition gsd = this.Service.GetGlobalSettingsDefinition();
                if (gsd != null && gsd.MeterVerificationCustomerInfo != null)
                {
                    testinfo.InstrumentOwner = gsd.MeterVerificationCustomerInfo.InstrumentOwner;
                    testinfo.Company = gsd.MeterVerificationCustomerInfo.CompanyName;
                    testinfo.Telephone = gsd.MeterVerificationCustomerInfo.ContactNumber;
                    testinfo.TestedBy = gsd.MeterVerificationCustomerInfo.ContactName;
                }
            }
            // Test name and note come only from the task; without test info they stay unset.
            if (this.MVDefinition.MeterVerificationTestInfo != null)
            {
                testinfo.TestName = this.MVDefinition.MeterVerificationTestInfo.TestName;
                testinfo.Note = this.MVDefinition.MeterVerificationTestInfo.TestNote;
            }
            testinfo.MVDeviceOutput = MVDefinition.MVOutputType;
            this.MeterVerificationContext.AddTestInfo(testinfo);
            testinfo = null;
        }

        /// <summary>
        /// Copies the connected identity into the device info row; tags are copied only when they
        /// are not null.
        /// </summary>
        private void AddDeviceInfo()
        {
            MVDeviceInfo deviceinfo = new MVDeviceInfo();
            var currentDevice = Device.Identity as AMSDeviceIdentity;
            deviceinfo.ReportID = _Report.ID;
            deviceinfo.TransmitterRevision = currentDevice.SoftwareRevision;
            deviceinfo.TransmitterModel = currentDevice.DeviceName;
            deviceinfo.Protocol = currentDevice.DeviceType;
            deviceinfo.Manufacturer = currentDevice.VendorName;
            deviceinfo.TransmitterSerialNumber = currentDevice.TransmitterSerialNumber;
            deviceinfo.SensorModel = currentDevice.SensorModel;
            if (currentDevice.LongTag != null)
            {
                deviceinfo.LongTag = currentDevice.LongTag;
            }
            if (currentDevice.DeviceTag != null)
            {
                deviceinfo.Tag = currentDevice.DeviceTag;
            }
            //Set FF DeviceTag to device info prior to rev 7
            if (IsFFDevice() && currentDevice.SoftwareRevision < 7)
            {
                // Example: an ff device at software revision 6 whose task holds a non-empty
                // FFDeviceTag stores that tag instead of the identity's DeviceTag.
                if (!string.IsNullOrEmpty(MVDefinition.FFDeviceTag))
                    deviceinfo.Tag = MVDefinition.FFDeviceTag;                
            }

            MeterVerificationContext.AddDeviceInfo(deviceinfo);
            deviceinfo = null;
        }

        /// <summary>
        /// A null value stays null; any other value is turned into a string with the en-US culture,
        /// so true becomes "True" and 0.04 becomes "0.04". Each row is tied to the current report's
        /// ID, so _Report must exist first.
        /// </summary>
        private void AddDataItem(string itemName, object value)
        {
            MVData mvdata = new MVData();
            mvdata.Name = itemName;
            mvdata.Value = value == null ? null : Convert.ToString(value, Info);
            mvdata.ReportID = this._Report.ID;
            this.MeterVerificationContext.AddMVData(mvdata);
        }

        /// <summary>
        /// Builds a report with a new GUID ID and the local time cut to whole seconds. Result
        /// starts false until CollectMVData derives it from the device data.
        /// </summary>
        private MVReport CreateMVReport()
        {
            AMSDeviceIdentity id = Device.Identity as AMSDeviceIdentity;
            MVReport result = new MVReport
                {
                    CPHartUniqueID = Device.Identity.DeviceID,
                    SensorSerialNumber = id.SensorSerialNumber,
                    Result = false,
                    ID = Guid.NewGuid().ToString(),
                    DateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second),
                    SourceType = (int)MeterVerificationSourceTypes.MV_TASK,
                    AMSTag = id.AMSTag,
                    IsOffline = IsOnlineMV ? false : true,
                    TaskGroupName = this.GroupName
                };
            
            return result;
        }

        /// <summary>
        /// Stores fixed rows first, then every MVScreenVars value, then the synced log data. It
        /// then derives the report's result and run number from the log, by online or offline mode
        /// and core type, and syncs the fieldbus dataset last.
        /// </summary>
        private bool CollectMVData()
        {
            ItemCollection MVScreenItems = Device.GetItemCollectionFromGroup("MVScreenVars");
            ItemValueResultCollection results = null;
            DiagnosticInfoCollection diags = null;

            AddDataItem("DeviceTypeCode", Identity.DeviceTypeCode.ToString());
            AddDataItem("Transmitter Revision", Identity.SoftwareRevision.ToString());
            AddDataItem("MVCalType", (int)AppConstants.MVCalTypeAtDeviceLevel.FLOW_CAL_FACTORS);  //Fixed as Flow Cal Factor
            AddDataItem("ConfigChanged", IsConfigChanged.ToString());
            AddDataItem("ZeroChanged", IsZeroChanged.ToString());
            // Stored as True only when the loop ended in Passed; the log branches below may add a
            // second MVState row taken from the device's own data.
            AddDataItem("MVState", _MVState == MVState.Passed);

            Device.Read(new OperationContext(), MVScreenItems, out results, out diags);

            if (results != null)
            {
                foreach (ItemValueResult result in results)
                {
                    // Non-null values are stored as they are. For ff devices, a null
                    // FlowCalFactor_Str10 is rebuilt only when both FLOCAL1 and FLOCAL2 are
                    // present; other null values are logged and skipped.
                    if (result != null && result.Value != null)
                    {
                        AddDataItem(result.Name, result.Value);
                    }
                    // only for fieldbus when adding calfactors  
                    else if (IsFFDevice() && result.Name == "FlowCalFactor_Str10")
                    {
                        //if we  do not have Property1 and Property2 cannot add FlowCalFactor
                        if (results.Contains("FLOCAL1") && results.Contains("FLOCAL2"))
                        {
                            var fmt = Device.GetFormatter("Float");
                            if (fmt != null)
                            {
                                var format = "0.0000";
                                // FLOCAL1 is formatted with the pattern 0.0000 and FLOCAL2's plain
                                // string is appended to it with no separator.
                                var Prop1 = fmt.Format(results["FLOCAL1"].Value, format);
                                format = "0.00";
                                var Prop2 = Convert.ToString(results["FLOCAL2"].Value);
                                result.Value = Prop1 + Prop2;
                                AddDataItem(result.Name, result.Value);
                            }
                        }
                    }
                    else
                    {
                        Log.Error("Meter Verification--Value not added to dataBase because of null value");
                    }
                }
            }

            // The logged values read by the helper are stored as rows in the same way, skipping
            // nulls.
            ItemValueResultCollection results1 = _SyncLiveData.SyncLiveData();
            if (results1 != null)
            {
                foreach (ItemValueResult result1 in results1)
                {
                    if (result1 != null && result1.Value != null)
                    {
                        AddDataItem(result1.Name, result1.Value);
                    }
                    else
                    {
                        Log.Error("Meter Verification--Value not added to dataBase because of null value");
                    }
                }
            }

            if (results1 != null && IsOnlineMV)
            {
                if (Device.Identity.DeviceTypeCode != (int)AppConstants.COREDEVICETYPE.CORE_RXi && results1.Contains("FCFVDatalog_Status"))
                {
                    int value = 0;
                    if (int.TryParse(Convert.ToString(results1["FCFVDatalog_Status"].Value), out value))
                    {
                        // The status packs three fields. Example: 149 gives abort code 149 & 15 =
                        // 5, abort status (149 >> 4) & 7 = 1, and bit 128 set, so the result is
                        // false.
                        int AbortCode = value & 15;
                        AddDataItem("AbortCode", AbortCode.ToString());
                        int AbortStatus = value >> 4;
                        AbortStatus = AbortStatus & 7;
                        AddDataItem("AbortStatus", AbortStatus.ToString());

                        bool boolMVState = ((value & 128) == 128) ? false : true;
                        _Report.Result = boolMVState;
                        AddDataItem("MVState", boolMVState.ToString());
                    }
                }
                // The run number comes from the data log here. RXi cores also store the abort
                // rows, and their result is derived from the two stiffness counts.
                if (results1.Contains("FCFVDatalog_RunNumber"))
                {
                    int value = 0;
                    if (int.TryParse(Convert.ToString(results1["FCFVDatalog_RunNumber"].Value), out value))
                    {
                        _Report.RunNumber = value;
                    }
                    if (Device.Identity.DeviceTypeCode == (int)AppConstants.COREDEVICETYPE.CORE_RXi)
                    {
                        if (results1.Contains("AbortCode") && int.TryParse(Convert.ToString(results1["AbortCode"].Value), out value))
                        {
                            AddDataItem("AbortCode", value.ToString());
                        }
                        if (results1.Contains("StateAtAbort") && int.TryParse(Convert.ToString(results1["StateAtAbort"].Value), out value))
                        {
                            AddDataItem("AbortStatus", value.ToString());
                        }
                        int lpoFailCnt = 0;
                        int rpoFailCnt = 0;
                        if (results1.Contains("StiffnessOutOfLimitsLPO")
                            && results1.Contains("StiffnessOutOfLimitsRPO")
                            && int.TryParse(Convert.ToString(results1["StiffnessOutOfLimitsLPO"].Value), out lpoFailCnt)
                            && int.TryParse(Convert.ToString(results1["StiffnessOutOfLimitsRPO"].Value), out rpoFailCnt))
                        {
                            bool boolMVState = false;
                            if (Device.Identity.DeviceTypeCode == (int)AppConstants.COREDEVICETYPE.CORE_RXi)
                            {
                                boolMVState = (lpoFailCnt + rpoFailCnt > 0) ? false : true;
                            }
                            _Report.Result = boolMVState;
                            AddDataItem("MVState", boolMVState.ToString());
                        }
                    }
                }
            }
            else if (results1 != null)
            {
                int lpoFailCnt = 0;
                int rpoFailCnt = 0;
                if (results1.Contains("StiffnessOutOfLimitsLPO")
                    && results1.Contains("StiffnessOutOfLimitsRPO")
                    && int.TryParse(Convert.ToString(results1["StiffnessOutOfLimitsLPO"].Value), out lpoFailCnt)
                    && int.TryParse(Convert.ToString(results1["StiffnessOutOfLimitsRPO"].Value), out rpoFailCnt))
                {
                    bool boolMVState = false;
                    if (Device.Identity.DeviceTypeCode != (int)AppConstants.COREDEVICETYPE.CORE_RXi)
                    {
                        boolMVState = (lpoFailCnt == 0 && rpoFailCnt == 0) ? true : false;
                    }
                    else
                    {
                        boolMVState = (lpoFailCnt + rpoFailCnt > 0) ? false : true;
                    }
                    _Report.Result = boolMVState;
                    AddDataItem("MVState", boolMVState.ToString());
                }
                if (results1.Contains("FCFValidationCounter"))
                {
                    int value = 0;
                    if (int.TryParse(Convert.ToString(results1["FCFValidationCounter"].Value), out value))
                    {
                        _Report.RunNumber = value;
                    }
                }
            }
            // Fieldbus devices also sync their logged dataset against the finished report.
            if (IsFFDevice())
            {
                this._SyncLiveData.SyncLiveFFMVDataSetData(this._Report);
            }
            return true;
        }

        /// <summary>
        /// Only ff-protocol tasks have a saved block mode to restore, and that is judged by the
        /// task's protocol string.
        /// </summary>
        private void SetMVCompletedActions()
        {
            //set Diagnostic block to original state
            if (IsFFDevice())
            {
                ResetDiagnosticTargetModeToOOS();
            }

        }

        /// <summary>
        /// Saves the report.
        /// </summary>
        private void SaveReport()
        {
            if (MVDefinition == null)
                return;
            if (MVDefinition.MeterVerificationTestInfo == null)
            {
                MVDefinition.MeterVerificationTestInfo = new MeterVerificationTestInfo();
                MVDefinition.MeterVerificationTestInfo.GenerateReport = true;
            }
            if (!MVDefinition.MeterVerificationTestInfo.GenerateReport)
                return;

            MVReportWindow mvReport = new MVReportWindow();
            mvReport.FDADeviceConfiguration = Device.FDADeviceConfiguration;
            mvReport.ResourceProvider = this.Service.ResourceProvider;
            mvReport.Load(_Report);

            SaveReport saveReport = new SaveReport(mvReport);

            // When the save reports failure, the report is exported as CSV and PDF into a folder
            // for this run instead.
            bool isfilesaved = saveReport.SaveMVReport();

            if (!isfilesaved)
            {
                string exportPath = GetOrCreateFolderPath();

                mvReport.ExportCSV(exportPath);
                mvReport.SaveReportToPDF(exportPath);
            }
            else
            {
                saveReport.Close();
            }

            saveReport.Close();
            saveReport.Dispose();
            saveReport = null;
            mvReport.UnloadReport();
            mvReport.Dispose();
            mvReport = null;
        }

        /// <summary>
        /// Gets the or create folder path.
        /// Creates if folder path does not exist
        /// </summary>
        /// <returns></returns>
        private string GetOrCreateFolderPath()
        {
            // Example: tag FT1, serial 123 and run number 4 give the folder Meter
            // Verification\FT1-123-4 under the application path; a null tag leaves only -123-4.
            string strfilepath = SnapOnApplication.Path + @"\Meter Verification\" + Identity.DeviceTag + "-" + Identity.SensorSerialNumber + "-" + _Report.RunNumber;
            if (!System.IO.Directory.Exists(strfilepath))
            {
                System.IO.Directory.CreateDirectory(strfilepath);
            }
            return strfilepath;
        }

        /// <summary>
        /// Gets the network name for 800 series device.
        /// </summary>
        /// <param name="AMSTag">The AMS tag.</param>
        /// <returns></returns>
        private string GetNetworkName(string AMSTag)
        {
            string networkName = "";
            if (Device != null)
            {
                var id = Device.Identity as AMSDeviceIdentity;
                AMSChannelMaster masterchannel = Device.DataSource.Channel as AMSChannelMaster;
                networkName = masterchannel._Server.GetNetWorkName(AMSTag);
            }
            return networkName;
        }

    }
}
