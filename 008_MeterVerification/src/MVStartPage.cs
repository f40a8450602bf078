/*
 * Runs a meter verification from a wizard page and records its result. Enter reads device
 * features, marks whether configuration or zero changed since the last saved report, records the
 * current run counter, and starts a worker thread. That thread polls the device and drives the
 * _MVState state machine from Idle to a result. It begins when the shared start operation sets
 * MVStarted, reads algorithm progress and the run counter, and classifies the outcome from abort
 * and stiffness items. On a result it saves a report with its data rows to the verification
 * database, shows a message box and resets to Idle. _MVState, _AbortCode and _Report are shared
 * between the thread and the methods it calls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SOLRELIO;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.DortaTro;
using SOLRELIO.Windows;
using SOLRELIO.UI;
using SOLRELIO.Localization;
using MVSnapOnDB;

namespace MeterVerification
{
    using System.Globalization;

    
    /// <summary>
    /// Wizard page for one device. Most device reads and UI updates happen on the worker thread,
    /// and changes to visible controls go through the application dispatcher.
    /// </summary>
    internal class MVStartPage : MethodPage
    {
        /// <summary>
        /// Compared with Identity.DeviceTypeCode to choose between two sets of item names, two pass
        /// rules, and how the datalog index is selected before the run counter is read.
        /// </summary>
        private const int Analog5700DeviceTypeCode = 8006;

        /// <summary>
        /// Current step of the run state machine. RunMVThread reads and writes it, and so do
        /// SetMVCompletedActions, SetMVAbortedActions and ChangeMVButtonState, which the thread
        /// calls. The button layout depends on its value at the moment ChangeMVButtonState runs.
        /// </summary>
        private MVState _MVState;
        /// <summary>
        /// Set only by GetMVResultStatus. SetMVAbortedActions later turns it into reason and
        /// recommendation text, so it must be read before the abort actions run.
        /// </summary>
        private int _AbortCode;
        private int _AbortState;
        /// <summary>
        /// Run counter baseline. The worker treats a counter that differs from this value as proof
        /// that a run has finished.
        /// </summary>
        private int _RunNumber;
        /// <summary>
        /// Created fresh by each UpdateDatabase call and read by CollectMVData during that same
        /// save.
        /// </summary>
        private MVHistoryDataLog _SyncLiveData;
        private SnapOnDevice _Device;
        private bool IsFFDevice;
        private bool IsOnlineMV;
        /// <summary>
        /// Both flags are recomputed by SetConfigurationChangeStatus and stored with each report by
        /// CollectMVData as "True" or "False".
        /// </summary>
        private bool IsZeroChanged;
        private bool IsConfigChanged;
        private bool Is8XX;
        private IResourceProvider _ResourceProvider;
        private MethodWidget _MethodWidget;
        /// <summary>
        /// Operation shared with the start button. Its MVStarted flag hands a new run to the worker
        /// thread, and its MVOutputState affects both the buttons and the stored test info.
        /// </summary>
        private MVStartOperation _MVOPeration;
        private AMSDeviceIdentity _Identity;
        /// <summary>
        /// Report being saved. Its ID is the key that every data row, device info and test info
        /// record added during the save refers to.
        /// </summary>
        private MVReport _Report;

        /// <summary>
        /// 
        /// </summary>
        public override void Enter()
        {
            // Only Previous is enabled on entry. Completion or abort handling re-enables the
            // wizard later, depending on mode and outcome.
            base.Enter();
            base.Wizard.SetButtonState(MethodPageButtonState.Previous);

            // Both saving indicators stay hidden until UpdateDatabase shows them.
            Controller.HideControl(Controller.GetControl("LoadingImage"));
            Controller.HideControl(Controller.GetControl("SavingMVDatatoDB"));

            _MVOPeration = (Controller as WidgetController).GetOrCreateOperation("MVStartOperation") as MVStartOperation;
            _MethodWidget = Controller.Widget as MethodWidget;
            _Device = Controller.Device as SnapOnDevice;
            _Identity = Controller.Device.Identity as AMSDeviceIdentity;
            _ResourceProvider = _Device.ResourceProvider;
            // Feature flags are read once per entry and decide the item names and paths used for
            // the whole session.
            IsOnlineMV = _Device.IsFeatureEnabled("IsOnlineMV");
            Is8XX = _Device.IsFeatureEnabled("Is8XX");
            IsFFDevice = _Device.IsFeatureEnabled("IsFFDevice");

            // Must run after _Device, _Identity and _ResourceProvider are set above, because both
            // calls depend on them. The counter baseline must be taken before the worker starts
            // comparing against it.
            SetConfigurationChangeStatus();
            UpdateRunCounter();

            // The editable test name and note are copied into read-only items for display.
            DataItem testNameDataItem = Controller.GetItem("TestName");
            DataItem noteTextDataItem = Controller.GetItem("NoteText");

            DataItem readOnlyTestNameDataItem = Controller.GetItem("ReadOnlyTestName");
            DataItem readOnlyNoteTextDataItem = Controller.GetItem("ReadOnlyNoteText");

            if (testNameDataItem != null)
            {
                var textValue = Convert.ToString(testNameDataItem.Value);

                // Blank or whitespace values are shown as "Not Configured". For example, a note of
                // "   " displays that text. Nothing is copied when the read-only item is absent.
                if (string.IsNullOrWhiteSpace(textValue))
                {
                    textValue = "Not Configured";
                }

                if (readOnlyTestNameDataItem != null)
                {
                    readOnlyTestNameDataItem.SetValue(textValue);
                }
            }

            if (noteTextDataItem != null)
            {
                var textValue = Convert.ToString(noteTextDataItem.Value);

                if (string.IsNullOrWhiteSpace(textValue))
                {
                    textValue = "Not Configured";
                }

                if (readOnlyNoteTextDataItem != null)
                {
                    readOnlyNoteTextDataItem.SetValue(textValue);
                }
            }


            //kick off a thread to monitor MV Status in the meter and take actions.
            Thread RunMVThread = new Thread(this.RunMVThread);
            // A GUID makes each thread name unique. Every call of Enter starts another thread over
            // the same fields, and each one loops until App.Exit becomes true.
            RunMVThread.Name = "Run MV Thread:" + Guid.NewGuid().ToString();
            RunMVThread.Start();
        }
        /// <summary>
        /// 
        /// </summary>
        private void RunMVThread()
        {
            // Holds the last progress value read while the run is in progress.
            int percent = 0;
            
            // One state is handled per pass. The Idle case does not sleep, so it re-checks
            // MVStarted on every pass.
            while (!App.Exit)
            {
                switch (_MVState)
                {
                    case MVState.Idle:
                        {
                            // MVStarted is set on the shared operation object when a run is
                            // started, or by a retry in SetMVCompletedActions.
                            if (_MVOPeration.MVStarted)
                            {
                                _MVState = MVState.Started;
                            }
                        }
                        break;

                    case MVState.Started:
                        {
                            //do meter reads to check if meter has started MV Algorithm.
                            Thread.Sleep(3 * 1000);

                            // A non-zero progress value means the algorithm is running. Zero means
                            // it has not begun, or it has already finished, or the read failed,
                            // because ReadAlgorithmProgress returns 0 on failure.
                            if (0 != ReadAlgorithmProgress())
                            {
                                //this indicates that the algorithm has actually started.
                                //app can now show progress.
                                App.Current.Dispatcher.Invoke(
                                System.Windows.Threading.DispatcherPriority.Normal,
                                new Action(
                                    delegate()
                                    {
                                        // The cursor is a UI-thread object, so it is changed
                                        // through the dispatcher. Invoke blocks until the change
                                        // is done.
                                        Mouse.OverrideCursor = Cursors.Arrow;
                                    }));

                                // Called while _MVState is still Started, so the Started button
                                // layout applies: Abort is shown, or for an FF device with Normal
                                // output Start is only disabled. The later InProgress layout
                                // disables both buttons.
                                ChangeMVButtonState();
                                _MethodWidget.SetMVProgressState(true);
                                _MVState = MVState.InProgress;
                                Wizard.SetButtonState(MethodPageButtonState.Previous);
                                // The worker blocks the Back button for the rest of the run. The
                                // abort and completion paths re-enable navigation.
                                App.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                                           new System.Action(() => { _MethodWidget.BackButtonState(false); }));
                            }
                            else
                            {
                                //this means that the meter has completed an MV Run.
                                //Validation run has completed and run counter has incremented.

                                for (int i = 0; i < 4; i++)
                                {
                                    // Up to four passes. A non-zero progress value breaks out and
                                    // leaves the state at Started, so the next outer pass moves to
                                    // InProgress.
                                    if (0 != ReadAlgorithmProgress())
                                    {
                                        break;
                                    }

                                    // The result is read as soon as the counter moves away from
                                    // _RunNumber. If it never moves, the fourth pass (i == 3)
                                    // forces the read after three 3-second waits. For example,
                                    // with an unchanged counter the waits total 9 s, then 3 s more
                                    // here, then GetMVResultStatus adds its own 3 s.
                                    if (i == 3 || _RunNumber != ReadRunCounter())
                                    {
                                        Thread.Sleep(3 * 1000);
                                        
                                        //now that we are sure run is completed, lets read MV status
                                        _MVState = GetMVResultStatus();

                                        // An abort found before any progress was seen is handled
                                        // as DeviceAbortAtStart, which also refreshes the run
                                        // counter baseline.
                                        if (_MVState == MVState.DeviceAbort)
                                        {
                                         _MVState = MVState.DeviceAbortAtStart;
                                        }

                                        // GetMVResultStatus can also return InProgress, or Idle on
                                        // a failed read. Those states simply continue the loop.
                                        _MethodWidget.SaveMVRunState(_MVState);
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(3 * 1000);
                                    }
                                }

                            }

                            // The three output-option controls stay disabled while a run is
                            // pending. This runs on every Started pass, including passes that
                            // leave the state unchanged.
                            EnableOrDisableControls(false);
                        }
                        break;

                    case MVState.InProgress:
                        {
                            //meter MV algorithm in progress. Read progress value and update progress bar.
                            percent = ReadAlgorithmProgress();

                            // Zero progress, including a failed read, is treated as the end of the
                            // run.
                            if (0 == percent)
                            {
                                //progress has exceeded 100, means run is completed and run number has increased by 1.
                                //let the device sync up to resume measure and get back to Online state.

                                for (int i = 0; i < 5; i++)
                                {
                                    Thread.Sleep(1 * 1000);
                                    if (i == 4 || _RunNumber != ReadRunCounter())
                                    {
                                        // _MVState is still InProgress here, so both Start and
                                        // Abort end up disabled until the result handling resets
                                        // them.
                                        ChangeMVButtonState();
                                        _MVState = GetMVResultStatus();
                                        _MethodWidget.SaveMVRunState(_MVState);
                                        break;
                                    }
                                }

                                _MethodWidget.SetMVProgressState(false);
                            }
                            else
                            {
                                // Any non-zero value goes straight to the progress bar. The 50 ms
                                // sleep sets the polling rate.
                                UpdateProgressCtrl(percent);

                                //delay ensures that app doesnt burn CPU

                                Thread.Sleep(50);
                            }
                        }
                        break;

                    case MVState.Passed:
                        {
                            // The bar is forced to 100 before saving. SetMVCompletedActions resets
                            // _MVState to Idle or Started, so this case runs once per result.
                            UpdateProgressCtrl(100);
                            UpdateDatabase();
                            SetMVCompletedActions();
                        }
                        break;

                    case MVState.Failed:
                        {
                            UpdateProgressCtrl(100);
                            UpdateDatabase();
                            SetMVCompletedActions();
                        }
                        break;

                    case MVState.ManualAbort:
                        {
                            App.Current.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(
                                delegate()
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }));
                            SetMVAbortedActions();
                        }
                        break;

                    case MVState.DeviceAbort:
                        {
                            // Only online verification saves a device-aborted run. Offline device
                            // aborts go straight to the abort message.
                            if (IsOnlineMV)
                            {
                                UpdateDatabase();
                            }

                            App.Current.Dispatcher.Invoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(
                                delegate()
                                {
                                    Mouse.OverrideCursor = Cursors.Arrow;
                                }));
                            SetMVAbortedActions();
                        }
                        break;
                    case MVState.DeviceAbortAtStart:
                        {
                            App.Current.Dispatcher.Invoke(
                               System.Windows.Threading.DispatcherPriority.Normal,
                               new Action(
                                   delegate()
                                   {
                                       Mouse.OverrideCursor = Cursors.Arrow;
                                   }));

                            //Added to increment the Counter as during aborting the Counter is incremented
                            UpdateRunCounter();

                            SetMVAbortedActions();
                        }
                        break;

                    default:
                        {
                            // Covers any state without its own case, polling every 100 ms.
                            Thread.Sleep(100);
                        }
                        break;
                }
            }
        }

        void ChangeMVButtonState()
        {
            // The buttons are looked up by name each time. Any exception, such as a missing or
            // differently typed control, is swallowed, so the button state may silently stay
            // unchanged.
            try
            {
                ButtonControl startMVButton = Controller.GetControl("StartMV") as ButtonControl;
                ButtonControl abortMVButton = Controller.GetControl("AbortMV") as ButtonControl;

                // Idle: Start is shown and enabled, and Abort is hidden.
                if (MVState.Idle == _MVState)
                {
                    startMVButton.Visible = true;
                    startMVButton.Enabled = true;

                    abortMVButton.Visible = false;
                }

                if (_MVState == MVState.Started)
                {
                    // For an FF device that continues measuring, the run cannot be aborted
                    // (MVStartOperation ignores Abort then): Start is only disabled and Abort is not shown.
                    if ((IsFFDevice)
                        && (_MVOPeration.MVOutputState == AppConstants.MVOutputState.Normal))
                    {
                        startMVButton.Enabled = false;
                    }
                    else
                    {
                        startMVButton.Visible = false;
                        abortMVButton.Visible = true;
                        abortMVButton.Enabled = true;
                    }
                }

                // While in progress, both buttons stay visible in their Started layout but are
                // disabled.
                if (_MVState == MVState.InProgress)
                {
                    startMVButton.Enabled = false;
                    abortMVButton.Enabled = false;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        private void UpdateProgressCtrl(int value)
        {
            // The control is found on the calling thread, but its value is set on the UI thread.
            // Invoke waits for that to finish.
            ProgressBar PrgCtrl = Controller.GetControl("AlgorithmProgress") as ProgressBar;

            App.Current.Dispatcher.Invoke(
            System.Windows.Threading.DispatcherPriority.Normal,
            new Action(
                delegate()
                {
                    PrgCtrl.SetValue(value);
                }));
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public StatusCode SetDataLogIndex(int index)
        {
            // Selects which datalog entry later FCFVDatalog reads return. If the write throws, the
            // error is logged and Good is still returned.
            StatusCode sc = StatusCode.Good;
            try
            {
                sc = _Device.MsgWrite("FCFVDatalog_Index", index);
            }
            catch (Exception ex)
            {
                Log.Error("unable to SetDataLogIndex", ex);
            }
            return sc;
        }
        /// <summary>
        /// 
        /// </summary>
        private void UpdateRunCounter()
        {
            // The fresh counter becomes the new baseline and is mirrored into the controller item
            // that matches the mode: the datalog item online, the validation counter offline.
            _RunNumber = ReadRunCounter();
            if (this.IsOnlineMV)
            {
                Controller.SetValue("FCFVDatalog_RunNumber", _RunNumber);
            }
            else
            {
                Controller.SetValue("FCFValidationCounter", _RunNumber);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private int ReadRunCounter()
        {
            object oRunNumber = null;

            // Online mode reads the counter from the datalog, so an index must be written first.
            // Non-analog devices use entry 0. The analog device first reads LastMVRunIndexNumber
            // and selects that entry.
            if (IsOnlineMV)
            {
                if (_Device.Identity.DeviceTypeCode != Analog5700DeviceTypeCode)
                {
                    SetDataLogIndex(0);
                }
                else
                {
                    int index = _Device.ReadValue<int>("LastMVRunIndexNumber");
                    SetDataLogIndex(index);
                }
            }
            _Device.Read(this.IsOnlineMV ? "FCFVDatalog_RunNumber" : "FCFValidationCounter", out oRunNumber);
            // A missing value counts as run 0. Convert.ToInt16 throws OverflowException for values
            // outside the short range, for example 40000.
            if (null == oRunNumber)
            {
                return (0);
            }
            else
            {
                return (Convert.ToInt16(oRunNumber));
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private int ReadAlgorithmProgress()
        {
            // A one-item read, so index 0 of the result is AlgorithmProgress.
            ItemCollection itemColl = new ItemCollection();
            itemColl.Add(new Item("AlgorithmProgress"));

            ItemValueResultCollection itemValueColl = new ItemValueResultCollection();
            DiagnosticInfoCollection diagnosticCollection = null;
            StatusCode statusCode = _Device.MsgRead(new OperationContext(), itemColl, out itemValueColl, out diagnosticCollection);

            // check that item is not null
            if (itemValueColl[0].Value == null || !StatusCode.IsGood(statusCode))
            {
                Log.Error("Failed to Read AlgorithmProgress!!");
                return (0);
            }

            Log.Debug("Algorithm Progress val = " + Convert.ToInt16(itemValueColl[0].Value));
            return (Convert.ToInt16(itemValueColl[0].Value));
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private MVState GetMVResultStatus()
        {
            // Stays Idle if an exception occurs or if no rule below matches. For example, abort
            // code 0 with a state other than 1 or 16 returns Idle.
            MVState mvState = MVState.Idle;
            try
            {
                //now that we are sure run has completed, read "End of MV state" and "Abort Code".
                //this is to determine MV result state - Pass or Fail or Aborted.
                Thread.Sleep(3 * 1000);
                var itemColl = new ItemCollection();

                // The analog device reports its abort code through a datalog item, while the
                // others use AbortCode. The same choice is repeated when the value is read back
                // below.
                if (_Device.Identity.DeviceTypeCode == Analog5700DeviceTypeCode)
                {
                    itemColl.Add(new Item("FCFVDatalog_AbortCode"));
                }
                else
                {
                    itemColl.Add(new Item("AbortCode"));
                }
                itemColl.Add(new Item("StateAtAbort"));

                itemColl.Add(new Item("StiffnessOutOfLimitsLPO"));
                itemColl.Add(new Item("StiffnessOutOfLimitsRPO"));

                ItemValueResultCollection result = null;
                DiagnosticInfoCollection diag = null;

                StatusCode sc = _Device.MsgRead(new OperationContext(), itemColl, out result, out diag);
                // A failed read clears MVStarted and returns Idle, so the worker goes back to
                // waiting for a new start instead of retrying.
                if (!StatusCode.IsGood(sc))
                {
                    Log.Error("Failed to read MV result status items!!");
                    _MVOPeration.MVStarted = false;
                    return (MVState.Idle);
                }

                if (_Device.Identity.DeviceTypeCode == Analog5700DeviceTypeCode)
                {
                    _AbortCode = Convert.ToInt16(result["FCFVDatalog_AbortCode"].Value);
                }
                else
                {
                    _AbortCode = Convert.ToInt16(result["AbortCode"].Value);
                }

                _AbortState = Convert.ToInt16(result["StateAtAbort"].Value);

                //get Stiffness status flag
                int sktLPO = Convert.ToInt16(result["StiffnessOutOfLimitsLPO"].Value);
              
                int sktRPO = Convert.ToInt16(result["StiffnessOutOfLimitsRPO"].Value);

                // Decision table. Code 0 with state 1 means InProgress, code 0 with state 16 is
                // checked for stiffness, code 1 means ManualAbort, and any other positive code
                // means DeviceAbort. For example, code 5 with any state gives DeviceAbort.
                if ((_AbortCode == 0) && (_AbortState == 1))            //In Progress
                {
                    mvState = MVState.InProgress;
                }
                else if ((_AbortCode == 0) && (_AbortState == 16))    //End of MV
                {
                    // The analog device passes when the two flags sum to 0, and fails when the sum
                    // is positive. Other devices pass only when both flags are exactly 0. For
                    // example, LPO 0 and RPO 1 fails under both rules.
                    if (_Device.Identity.DeviceTypeCode == Analog5700DeviceTypeCode)
                    {

                        if (sktLPO + sktRPO > 0)
                        {
                            mvState = MVState.Failed;
                        }
                        else
                        {
                            mvState = MVState.Passed;
                        }
                    }
                    else
                    {
                        if (0 == sktLPO && 0 == sktRPO)
                        {
                            mvState = MVState.Passed;
                        }
                        else
                        {
                            mvState = MVState.Failed;
                        }
                    }
                }
                else if (_AbortCode == 1) {
                    mvState = MVState.ManualAbort;
                }
                else if (_AbortCode > 0 && _AbortCode != 1)             // All other aborts                                  
                {
                    mvState = MVState.DeviceAbort;
                }
            }
            catch (Exception)
            {
            }
             return mvState;
        }
        /// <summary>
        /// 
        /// </summary>
        private void SetMVCompletedActions()
        {
            // FF devices have their diagnostic target mode reset before the result is shown.
            if (IsFFDevice)
            {
                _MVOPeration.ResetDiagnosticTargetModeToOOS();
            }

            var ResultText = Controller.ResourceProvider.GetString(_MVState == MVState.Passed ?
                                                                     "MV_Passed_Text" :
                                                                     "MV_Failed_Text");

            // A pass shows an OK box and enables all wizard buttons on the UI thread. It then
            // writes the result text to the audit trail.
            if (Convert.ToBoolean(_MVState == MVState.Passed))
            {
                App.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate()
                    {
                        DPIMessageBox.Show(ResultText,
                                       Controller.ResourceProvider.GetString("MVSnapOnVersion"),
                                       DPIMessageBoxButtons.Ok,
                                       MessageBoxImage.Information);


                        Wizard.SetButtonState(MethodPageButtonState.Enabled);
                    }));

                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", ResultText);
            }
            else
            {
                DPIMessageBoxResults result = DPIMessageBoxResults.Ok;

                // Invoke blocks until the box closes, so result holds the user's choice before it
                // is tested below.
                App.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate()
                    {
                        result = DPIMessageBox.Show(ResultText,
                                       Controller.ResourceProvider.GetString("MVSnapOnVersion"),
                                       DPIMessageBoxButtons.RetryCancel,
                                       MessageBoxImage.Error);
                    }));

                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", ResultText);

                // Retry only counts if StartMV succeeds. The worker is then re-armed in Started,
                // and the method returns before the reset below, so the output controls stay
                // disabled. If StartMV fails, the method continues as if Cancel had been chosen.
                if ((DPIMessageBoxResults.Retry == result) && _MVOPeration.StartMV())
                {
                    _MVOPeration.MVStarted = true;
                    _MVState = MVState.Started;

                    ChangeMVButtonState();
                    return;
                }

                //cancel selected. 
                if (IsOnlineMV)
                {
                    Wizard.SetButtonState(MethodPageButtonState.Enabled);
                }
                else
                {
                    Wizard.SetButtonState(MethodPageButtonState.Previous);
                }
            }

            // Clearing MVStarted before setting Idle stops the Idle case from restarting the run
            // at once.
            _MVOPeration.MVStarted = false;
            _MVState = MVState.Idle;

            EnableOrDisableControls(true);
            ChangeMVButtonState();
        }
        /// <summary>
        /// 
        /// </summary>
        public void SetMVAbortedActions()
        {
            if (IsFFDevice)
            {
                _MVOPeration.ResetDiagnosticTargetModeToOOS();
            }

            // _AbortCode is converted to its decimal string, for example 7 becomes "7", and looked
            // up in two device enumerations. Unknown codes give empty text.
            string abortCodeMsg = GetEnumStringForCode("AbortCodeMessage", _AbortCode.ToString());
            string abortCodeCorrectionMsg = GetEnumStringForCode("AbortCodeCorrectionMessage", _AbortCode.ToString());

            // The format string receives five arguments: the abort title, the reason label, the
            // reason, the recommendation label and the recommendation.
            string AbortMsg = String.Format(Controller.ResourceProvider.GetString("Aborted_Msg"),
                Controller.ResourceProvider.GetString("Abort_Text"),
                Controller.ResourceProvider.GetString("Reason_Label"),
                abortCodeMsg,
                Controller.ResourceProvider.GetString("Recommendation_Label"),
                abortCodeCorrectionMsg);

            App.Current.Dispatcher.Invoke(
              System.Windows.Threading.DispatcherPriority.Normal,
              new Action(
                  delegate()
                  {
                      DPIMessageBox.Show(AbortMsg,
                                     Controller.ResourceProvider.GetString("MVSnapOnVersion"),
                                     DPIMessageBoxButtons.Ok,
                                     MessageBoxImage.Error
                                     );

                      // This call is already on the UI thread. The inner Invoke therefore runs
                      // directly and resets the bar to 0.
                      UpdateProgressCtrl(0);
                  }));

            // Only an online device abort enables all wizard buttons. Manual aborts, aborts at
            // start, and all offline aborts only re-enable Back. Both operands of & are evaluated,
            // which gives the same result as && here.
            if (IsOnlineMV & _MVState == MVState.DeviceAbort)
            {
                Wizard.SetButtonState(MethodPageButtonState.Enabled);
            }
            else  //allow back for offline MV 
            {
                var methodWidget = (Wizard as MethodWidget);
                App.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate()
                    {
                        methodWidget.BackButtonState(true);
                    }));
            }

            // The output controls are re-enabled and the state is reset before the buttons are
            // redrawn, so ChangeMVButtonState sees Idle.
            EnableOrDisableControls(true);
            _MVState = MVState.Idle;
            _MVOPeration.MVStarted = false;
            ChangeMVButtonState();
        }

        private void EnableOrDisableControls(bool bEnable)
        {
            // The three output-option controls are enabled or disabled together, so they cannot
            // change during a run.
            if (bEnable)
            {
                Controller.EnableControl(Controller.GetControl("ContinueMeasuring"));
                Controller.EnableControl(Controller.GetControl("OutputsHeldatLMV"));
                Controller.EnableControl(Controller.GetControl("OutputsatFault"));
            }
            else
            {
                Controller.DisableControl(Controller.GetControl("ContinueMeasuring"));
                Controller.DisableControl(Controller.GetControl("OutputsHeldatLMV"));
                Controller.DisableControl(Controller.GetControl("OutputsatFault"));
            }
        }

        private string GetEnumStringForCode(string groupName, string code)
        {
            // The group comes from the device configuration, and the matching item's label is
            // translated through the resource provider. Empty text is returned when the group or
            // item is missing.
            var enumdef = _Device.FDADeviceConfiguration.GetEnumeration(groupName);
            if (null != enumdef)
            {
                var enumItemdef = enumdef.GetItemMatchingValue(code);
                if (null != enumItemdef)
                    return Controller.ResourceProvider.GetString(enumItemdef.Label);
            }
            return string.Empty;
        }

        public override void OnNext(SOLRELIO.UI.LoadNextCallback callback)
        {
            var ItemCollection = (Controller as WidgetController).BindableItemCollection;

            // The wizard moves on first. The test result is then built from the chart control, the
            // MeterWidgetVerification controller and the device identity, and loaded.
            callback.Invoke();

            IWidgetController ctrler = Controller.Device.GetWidget("MeterWidgetVerification");
            var control = Controller.GetControl("MVGraphImg");

            var chartControl = control as MVChartControl;
            Gigasoft.ProEssentials.Pego pego = chartControl.GetPego();

            MVTestResult testreport = new MVTestResult(pego,
                Controller.Device,
                ctrler,
                _Identity.DeviceID,
                _Identity.SensorSerialNumber,
                App.MeterVerificationContext);
            testreport.Load();
        }

        public override void OnCancel()
        {
            base.OnCancel();
        }

        public override void OnBack()
        {
            // Going back re-enables every wizard button.
            Wizard.SetButtonState(MethodPageButtonState.Enabled);
        }

        private void ShoworHideLoadingImage(bool show)
        {
            try
            {
                // Both controls are shown or hidden together. Any exception, such as a missing
                // image file or a missing control, is logged and otherwise ignored.
                IControl LoadingImage = Controller.GetControl("LoadingImage");
                IControl SavingMVDatatoDB = Controller.GetControl("SavingMVDatatoDB");

                AnimatedImage aLoadingImage = LoadingImage as AnimatedImage;
                if (show)
                {
                    // The animation is read from disk each time it is shown.
                    Bitmap loadingBmp = new Bitmap(SnapOnApplication.Path + "//AppData//Images//loading.gif");

                    if (loadingBmp != null)
                    {
                        aLoadingImage.LoadImage(loadingBmp);
                        aLoadingImage.StartAnimate();
                        aLoadingImage.SetVisibility(Visibility.Visible);
                        Controller.ShowControl(LoadingImage);
                        Controller.ShowControl(SavingMVDatatoDB);
                    }
                }
                else
                {
                    aLoadingImage.StopAnimate();
                    aLoadingImage.SetVisibility(Visibility.Collapsed);
                    Controller.HideControl(LoadingImage);
                    Controller.HideControl(SavingMVDatatoDB);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred in Initialize", ex);
            }
        }

        private bool UpdateDatabase()
        {
            // Shows the saving indicator and sets the widget's saving flag before the fixed 5 s
            // wait and the data collection.
            ShoworHideLoadingImage(true);
            _MethodWidget.SetDataSavingState(true);

            _SyncLiveData = new MVHistoryDataLog(App.MeterVerificationContext,
                                             Controller.Device,
                                             false);
            try
            {
                Thread.Sleep(5000);

                // The report must exist before the three collectors run, because each of them
                // stamps its records with _Report.ID.
                this._Report = this.CreateMVReport();

                App.MeterVerificationContext.AddReport(_Report);

                GetTestInfo();

                GetDeviceInfo();

                CollectMVData();

                // The context is saved before DuplicateMVReportDeleteonExist is called with the
                // new report.
                App.MeterVerificationContext.Save();

                App.MeterVerificationContext.DuplicateMVReportDeleteonExist(_Report);

                ShoworHideLoadingImage(false);

                string DataSavedToDB = _ResourceProvider.GetString("DataSavedToDatabase");

                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", DataSavedToDB);
            }
            catch (Exception ex)
            {
                // On failure, the error is logged, the saving flag is cleared, a failure entry is
                // written to the audit trail and false is returned. The change flags are not
                // recomputed on this path.
                Log.Error("Failed to save Data to DB", ex);
                _MethodWidget.SetDataSavingState(false);

                string DataFailedToDB = _ResourceProvider.GetString("DataFailedToSaveDB");

                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", DataFailedToDB);

                return false;
            }

            _MethodWidget.SetDataSavingState(false);

            // The change flags are recomputed against the report just saved.
            SetConfigurationChangeStatus();
            return true;
        }

        private bool CollectMVData()
        {
            // The group lists the screen variables whose current controller values are stored with
            // the report.
            SOLRELIO.Data.ItemCollection MVScreenVars = _Device.GetItemCollectionFromGroup("MVScreenVars");

            // Fixed rows come first. MVCalType is always 1, and the change flags are stored as
            // their Boolean text.
            this.AddDataItem("DeviceTypeCode", _Identity.DeviceTypeCode.ToString());
            this.AddDataItem("Transmitter Revision", _Identity.SoftwareRevision.ToString());
            this.AddDataItem("MVCalType", 1);
            this.AddDataItem("ConfigChanged", IsConfigChanged.ToString());
            this.AddDataItem("ZeroChanged", IsZeroChanged.ToString());

            //Add MV Screen Variables
            foreach (Item item in MVScreenVars)
            {
                this.AddDataItem(item.Name, Controller.GetValue(item.Name));
            }

            // The live values are read from the device. A null collection is replaced by an empty
            // one, so every Contains check below is false and the report keeps its defaults.
            SOLRELIO.Data.ItemValueResultCollection itemCollValue = _SyncLiveData.SyncLiveData();

            if (null != itemCollValue)
            {
                foreach (ItemValueResult item in itemCollValue)
                {
                    // Items with a null value are logged and skipped rather than stored.
                    if (null != item && null != item.Value)
                    {
                        this.AddDataItem(item.Name, item.Value);
                    }
                    else
                    {
                        Log.Error("Meter Verification--Value not added to dataBase because of null value");
                    }
                }
            }
            else
            {
                itemCollValue = new ItemValueResultCollection();
            }

            if (IsOnlineMV)
            {
                // Non-analog online devices pack the result into one status value. Bits 0 to 3
                // hold the abort code, bits 4 to 6 the abort status, and a set bit 7 means fail.
                // For example, status 147 gives abort code 3, abort status 1 and a fail. Status 32
                // gives code 0, status 2 and a pass.
                if (_Device.Identity.DeviceTypeCode != Analog5700DeviceTypeCode
                    && itemCollValue.Contains("FCFVDatalog_Status"))
                {
                    int status = 0;
                    if (int.TryParse(Convert.ToString(itemCollValue["FCFVDatalog_Status"].Value), out status))
                    {
                        int abortCode = status & 15;
                        this.AddDataItem("AbortCode", abortCode.ToString());

                        int abortStatus = status >> 4;
                        abortStatus = abortStatus & 7;
                        this.AddDataItem("AbortStatus", abortStatus.ToString());

                        bool mvState = (status & 128) == 128 ? false : true;
                        this._Report.Result = mvState;
                        this.AddDataItem("MVState", mvState.ToString());
                    }
                }

                // Without an FCFVDatalog_RunNumber item, no run number, abort or stiffness data is
                // added in online mode, and the report keeps Result false.
                if (itemCollValue.Contains("FCFVDatalog_RunNumber"))
                {
                    if (_Device.Identity.DeviceTypeCode != Analog5700DeviceTypeCode)
                    {
                        int mvRunNumber = 0;
                        if (int.TryParse(Convert.ToString(itemCollValue["FCFVDatalog_RunNumber"].Value), out mvRunNumber))
                        {
                            this._Report.RunNumber = mvRunNumber;
                        }
                    }
                    else
                    {
                        // The analog device takes its run number from a fresh counter read, which
                        // also rewrites the datalog index, instead of from the synced value.
                        this._Report.RunNumber = this.ReadRunCounter();
                        if (_Device.Identity.DeviceTypeCode == Analog5700DeviceTypeCode)
                        {
                            if (itemCollValue.Contains("AbortCode"))
                            {
                                int abortCode = 0;
                                if (int.TryParse(Convert.ToString(itemCollValue["AbortCode"].Value), out abortCode))
                                {
                                    this.AddDataItem("AbortCode", abortCode.ToString());
                                }
                            }

                            if (itemCollValue.Contains("StateAtAbort"))
                            {
                                int abortStatus = 0;
                                if (int.TryParse(Convert.ToString(itemCollValue["StateAtAbort"].Value), out abortStatus))
                                {
                                    this.AddDataItem("AbortStatus", abortStatus.ToString());
                                }
                            }

                            // The result is only set when both stiffness flags are present and
                            // parse as integers. Otherwise Result stays false as created.
                            if (itemCollValue.Contains("StiffnessOutOfLimitsLPO") && itemCollValue.Contains("StiffnessOutOfLimitsRPO"))
                            {
                                int sktLPO = 0;
                                int sktRPO = 0;
                                if (int.TryParse(Convert.ToString(itemCollValue["StiffnessOutOfLimitsLPO"].Value), out sktLPO) &&
                                    int.TryParse(Convert.ToString(itemCollValue["StiffnessOutOfLimitsRPO"].Value), out sktRPO))
                                {
                                    bool mvState = false;
                                    if (_Device.Identity.DeviceTypeCode != Analog5700DeviceTypeCode)
                                    {
                                        mvState = ((0 == sktLPO) && (0 == sktRPO)) ? true : false;
                                    }
                                    else
                                    {
                                        mvState = (sktLPO + sktRPO > 0) ? false : true;
                                    }
                                    this._Report.Result = mvState;
                                    this.AddDataItem("MVState", mvState.ToString());
                                }
                            }
                        }
                    }
                }

                this._Report.IsOffline = false;
            }
            else
            {
                // Offline mode uses the plain abort, state and stiffness items, and the validation
                // counter as the run number.
                this._Report.IsOffline = true;

                if (itemCollValue.Contains("AbortCode"))
                {
                    int abortCode = 0;
                    if (int.TryParse(Convert.ToString(itemCollValue["AbortCode"].Value), out abortCode))
                    {
                        this.AddDataItem("AbortCode", abortCode.ToString());
                    }
                }

                if (itemCollValue.Contains("StateAtAbort"))
                {
                    int abortStatus = 0;
                    if (int.TryParse(Convert.ToString(itemCollValue["StateAtAbort"].Value), out abortStatus))
                    {
                        this.AddDataItem("AbortStatus", abortStatus.ToString());
                    }
                }


                if (itemCollValue.Contains("StiffnessOutOfLimitsLPO") && itemCollValue.Contains("StiffnessOutOfLimitsRPO"))
                {
                    int sktLPO = 0;
                    int sktRPO = 0;
                    if (int.TryParse(Convert.ToString(itemCollValue["StiffnessOutOfLimitsLPO"].Value), out sktLPO) &&
                        int.TryParse(Convert.ToString(itemCollValue["StiffnessOutOfLimitsRPO"].Value), out sktRPO))
                    {
                        bool mvState = false;
                        if (_Device.Identity.DeviceTypeCode != Analog5700DeviceTypeCode)
                        {
                            mvState = ((0 == sktLPO) && (0 == sktRPO)) ? true : false;
                        }
                        else
                        {
                            mvState = (sktLPO + sktRPO > 0) ? false : true;
                        }
                        this._Report.Result = mvState;
                        this.AddDataItem("MVState", mvState.ToString());
                    }
                }

                if (itemCollValue.Contains("FCFValidationCounter"))
                {
                    int mvRunNumber = 0;
                    if (int.TryParse(Convert.ToString(itemCollValue["FCFValidationCounter"].Value), out mvRunNumber))
                    {
                        this._Report.RunNumber = mvRunNumber;
                    }
                }
            }

            // FF devices add an extra dataset tied to the same report.
            if (IsFFDevice)
            {
                this._SyncLiveData.SyncLiveFFMVDataSetData(this._Report);
            }
            // The run number item in the controller is updated to the value stored in the report.
            Controller.SetValue(IsOnlineMV ? "FCFVDatalog_RunNumber" : "FCFValidationCounter", _Report.RunNumber);
            return (true);
        }

        public StatusCode SetMVIndex(int index)
        {
            // Offline FF devices skip the write and report Good. A write that throws is logged and
            // Good is still returned.
            if (IsFFDevice && !IsOnlineMV)
                return StatusCode.Good;

            StatusCode sc = StatusCode.Good;
            try
            {
                sc = _Device.Write("IndexCodeToRead", index);
            }
            catch (Exception ex)
            {
                Log.Error("unable to SetDataLogIndex", ex);
            }
            return sc;
        }

        private void AddDataItem(string itemName, object value)
        {
            // Each value is stored as text formatted with en-US culture, so 1.5 is stored as "1.5"
            // under any user culture. A null value stays null. _Report must already be set.
            MVData item = new MVData();
            item.Name = itemName;
            item.Value = value == null ? null : Convert.ToString(value, this.Info);
            item.ReportID = _Report.ID;
            App.MeterVerificationContext.AddMVData(item);
        }

        private MVReport CreateMVReport()
        {
            // Result starts false and is set only by CollectMVData. A new GUID is the report ID.
            MVReport report = new MVReport();

            report.CPHartUniqueID = _Identity.DeviceID;
            report.SensorSerialNumber = _Identity.SensorSerialNumber;
            report.Result = false;
            report.ID = Guid.NewGuid().ToString();
            // The timestamp is built from its parts, which drops fractions of a second.
            report.DateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            report.SourceType = (int)MVSourceType.AMS;
            report.AMSTag = _Identity.AMSTag;
            return report;
        }

        public void GetDeviceInfo()
        {
            MVDeviceInfo deviceInfo = new MVDeviceInfo();
            deviceInfo.ReportID = _Report.ID;
            deviceInfo.TransmitterRevision = _Identity.SoftwareRevision;
            // The analog device is stored under a fixed model text. Other devices use the device
            // name.
            if (_Identity.DeviceTypeCode == Analog5700DeviceTypeCode)
            {
                deviceInfo.TransmitterModel = "5700 Analog";
            }
            else
            {
                deviceInfo.TransmitterModel = _Identity.DeviceName;
            }

            // Short and long tags are stored only when the device feature says they exist.
            if (_Device.IsFeatureEnabled("IsShortTagAvailable"))
            {
                deviceInfo.Tag = _Identity.DeviceTag;
            }

            if (_Device.IsFeatureEnabled("IsLongTagAvailable"))
            {
                deviceInfo.LongTag = _Identity.LongTag;
            }

            // Trailing spaces are trimmed from the fixed-width sensor string.
            deviceInfo.SensorModel = Convert.ToString(Controller.GetValue("SensorType_Str16")).TrimEnd();
            deviceInfo.TransmitterSerialNumber = Convert.ToString(Controller.GetValue("FinalAssemblyNumber"));
            deviceInfo.Manufacturer = _Identity.VendorName;
            deviceInfo.Protocol = _Identity.DeviceType;
            App.MeterVerificationContext.AddDeviceInfo(deviceInfo);

        }

        public void GetTestInfo()
        {
            // Test details come from the controller items the user fills in. The output state is
            // stored as its integer value.
            MVTestInfo testInfo = new MVTestInfo();
            testInfo.ReportID = _Report.ID;
            testInfo.InstrumentOwner = Convert.ToString(Controller.GetValue("InstrumentOwner"));
            testInfo.Company = Convert.ToString(Controller.GetValue("CompanyName"));
            testInfo.Telephone = Convert.ToString(Controller.GetValue("Telephone"));
            testInfo.TestName = Convert.ToString(Controller.GetValue("TestName"));
            testInfo.TestedBy = Convert.ToString(Controller.GetValue("ContactName"));
            testInfo.Note = Convert.ToString(Controller.GetValue("NoteText"));

            testInfo.MVDeviceOutput = (int)_MVOPeration.MVOutputState;

            App.MeterVerificationContext.AddTestInfo(testInfo);
        }

        public void SetConfigurationChangeStatus()
        {
            // Both flags are cleared first. The early returns below leave them false without
            // updating the labels or icons.
            string cfgChangeDetails = "";
            string zeroChangeDetails = "";
            IsConfigChanged = false;
            IsZeroChanged = false;

            try
            {
                // The baseline is the latest report for this device ID and sensor serial number.
                // Only reports whose source is AMS are compared.
                var latestReport = App.MeterVerificationContext.GetLatestReport(_Identity.DeviceID, _Identity.SensorSerialNumber);
                if (latestReport == null)
                    return;

                if (latestReport.SourceType != (int)MVSourceType.AMS)
                    return;

                var reportLstFromDB = App.MeterVerificationContext.GetMVDataListForReport(latestReport.ID);

                if (reportLstFromDB == null || reportLstFromDB.Count == 0)
                {
                    return;
                }

                string infoFormatStr = _ResourceProvider.GetString("TestValChangeFormat");

                SOLRELIO.Data.ItemCollection configItems = _Device.GetItemCollectionFromGroup("ConfigChangeVars");

                // Each configured item is compared as text with the value stored in the last
                // report. Items missing from that report are skipped.
                foreach (Item item in configItems)
                {
                    var lastMVRunInfo = reportLstFromDB.Where(I => I.Name == item.Name).FirstOrDefault();
                    if (lastMVRunInfo != null)
                    {
                        string curValue = Convert.ToString(Controller.GetValue(item.Name));
                        string dbValue = lastMVRunInfo.Value;

                        if (dbValue != curValue)
                        {
                            string itemlabel = _ResourceProvider.GetString(item.Name);
                            string unit = GetUnitforItem(item.Name);
                            // The format receives the label, current value, unit, stored value and
                            // unit. For example, a value changed from 2 to 3 fills the current
                            // slot with 3 and the stored slot with 2.
                            string formattedstr = string.Format(infoFormatStr, itemlabel, curValue, unit, dbValue, unit);
                            // A change in FlowSignalOffsetAtZeroFlow counts as a zero change.
                            // Every other item counts as a configuration change.
                            if (lastMVRunInfo.Name != "FlowSignalOffsetAtZeroFlow")
                            {
                                IsConfigChanged = true;
                                cfgChangeDetails += formattedstr + Environment.NewLine;
                            }
                            else
                            {
                                IsZeroChanged = true;
                                zeroChangeDetails += formattedstr + Environment.NewLine;
                            }
                        }
                    }
                }


                if (IsZeroChanged)
                {
                    // When zero changed, the factory offset line is appended to the zero details
                    // without a trailing newline.
                    var factoryValue =
                        reportLstFromDB.Where(
                            I => I.Name == "FactoryFlowSignalOffsetAtZeroFlow").FirstOrDefault();
                    if (factoryValue != null)
                    {
                        string curValue =
                            Convert.ToString(Controller.GetValue("FactoryFlowSignalOffsetAtZeroFlow"));

                        string itemlabel =
                            _ResourceProvider.GetString("FactoryFlowSignalOffsetAtZeroFlow");

                        string unit = GetUnitforItem("FactoryFlowSignalOffsetAtZeroFlow");

                        string formattedstr = string.Format(infoFormatStr, itemlabel, curValue, unit,
                                                            factoryValue.Value, unit);
                        zeroChangeDetails += formattedstr;
                    }
                }


                // Both calls always update their label, button and icon, whether or not anything
                // changed.
                ConfigChanged(IsConfigChanged, cfgChangeDetails);
                ZeroChanged(IsZeroChanged, zeroChangeDetails);
            }
            catch (Exception ex)
            {
                Log.Error("Exception Captured", ex);
            }
        }

        private string GetUnitforItem(string item)
        {
            // Unit names are translated through the resource provider. An empty string is returned
            // when the variable has no definition or no unit.
            VariableDefinition vdef = _Device.GetVariableDefinition(item);
            string strUnit = "";
            if (vdef != null)
            {
                strUnit = vdef.Unit;
                if (strUnit != null && strUnit != "")
                {
                    strUnit = _ResourceProvider.GetString(strUnit);
                }
            }
            return strUnit;
        }

        private void ConfigChanged(bool changed, string cfgChangeDetails)
        {
            // The label text, the enabled state of the details button and the icon all follow the
            // flag.
            string strStatus = changed ? _ResourceProvider.GetString("ConfigChanged") : _ResourceProvider.GetString("ConfigUnchanged");
            StaticTextBlock ConfigLabel = Controller.GetControl("ConfigStateLabel") as StaticTextBlock;
            ConfigLabel.SetLabelText(strStatus);

            ButtonControl cfgDetailsControl = Controller.GetControl("ConfigChangedDetails") as ButtonControl;
            cfgDetailsControl.Enabled = changed;

            string cfgImgPath = changed ? "/MeterVerification;component/AppData/Images/ExlamatoryMark.ico" : "/MeterVerification;component/AppData/Images/TickMark.ico";

            ImageControl icon = Controller.GetControl("ConfigStateImg") as ImageControl;
            BitmapImage cfgImageSource = new BitmapImage();
            cfgImageSource.BeginInit();
            // The relative pack URI loads an icon embedded in the application's own assembly.
            cfgImageSource.UriSource = new Uri(cfgImgPath, UriKind.Relative);
            cfgImageSource.EndInit();
            icon.SetImage(cfgImageSource);

            // The details go to the view operation for the details button. They are also written
            // to the audit trail with "\r\n" pairs removed, so the entry is a single line.
            if (changed)
            {
                var viewChanges = (Controller as WidgetController).GetOrCreateOperation("ViewConfigChanges") as ViewConfigChanges;
                viewChanges.ConfigChangeDetails = cfgChangeDetails;

                string EventDetails = (_ResourceProvider.GetString("ConfigurationChangeText"))
                    + cfgChangeDetails;

                EventDetails = EventDetails.Replace("\r\n", "");

                AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A794-91C7-11d5-A5B6-006008AF8E7D", EventDetails);
            }
        }

        private void ZeroChanged(bool changed, string zeroChangeDetails)
        {
            // Same as ConfigChanged, but for the zero offset controls, the ViewZeroChanges
            // operation and its own audit entry.
            string strStatus = changed ? _ResourceProvider.GetString("ZeroChanged") : _ResourceProvider.GetString("ZeroUnchanged");
            StaticTextBlock ZeroLabel = Controller.GetControl("ZeroStateLabel") as StaticTextBlock;
            ZeroLabel.SetLabelText(strStatus);

            ButtonControl zeroDetailsControl = Controller.GetControl("ZeroChangedDetails") as ButtonControl;
            zeroDetailsControl.Enabled = changed;

            string zeroImgPath = changed ? "/MeterVerification;component/AppData/Images/ExlamatoryMark.ico" : "/MeterVerification;component/AppData/Images/TickMark.ico";

            ImageControl zeroIcon = Controller.GetControl("ZeroStateImg") as ImageControl;
            BitmapImage zeroImageSource = new BitmapImage();
            zeroImageSource.BeginInit();
            zeroImageSource.UriSource = new Uri(zeroImgPath, UriKind.Relative);
            zeroImageSource.EndInit();
            zeroIcon.SetImage(zeroImageSource);

            if (changed)
            {
                var viewChanges = (Controller as WidgetController).GetOrCreateOperation("ViewZeroChanges") as ViewZeroChanges;
                viewChanges.ZeroChangeDetails = zeroChangeDetails;
                string EventDetails = (_ResourceProvider.GetString("ConfigurationChangeText")) + zeroChangeDetails;
                EventDetails = EventDetails.Replace("\r\n", "");
                AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A794-91C7-11d5-A5B6-006008AF8E7D", EventDetails);
            }
        }

        /// <summary>
        /// Fixed culture used by AddDataItem, so stored values do not depend on the user's locale.
        /// </summary>
        private CultureInfo Info = new CultureInfo("en-US");

    }
}
