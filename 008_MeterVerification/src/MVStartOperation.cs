/*
 * Starts and aborts a meter verification run by writing a batch of device items. Execute switches
 * between the two using the MVStarted flag. StartMV reads the user's output choice from three
 * device widget values, then picks the verification mode and output state. On FF devices in Hold
 * or Fault it first moves the diagnostic block target mode to 128, saving the old value in
 * _FFTargetMode so ResetDiagnosticTargetModeToOOS can restore it if the user refuses or the start
 * fails. Message boxes and cursor changes go through the WPF dispatcher, and successful starts,
 * aborts, failed starts and block mode changes are written to the audit trail.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Client;
using SOLRELIO.Controls;
using SOLRELIO.Localization;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using SOLRELIO.Windows;

namespace MeterVerification
{
    /// <summary>
    /// Operation to start Meter Verification
    /// </summary>
    public class MVStartOperation : OperationBase, IOperation
    {
        #region Properties

        /// <summary>
        /// Flag for started
        /// </summary>
        public bool MVStarted;

        /// <summary>
        /// Feature flags are read once in the constructor; they decide which items StartMV and
        /// AbortMV write and which resource keys the prompts use.
        /// </summary>
        private bool IsOnlineMV;
        private bool IsHARTDevice;
        private bool IsFFDevice;
         /// <summary>
         /// Holds the last target mode read by SetDiagnosticTargetModeToOOS. At its default of 128,
         /// ResetDiagnosticTargetModeToOOS writes nothing, so a restore before any read is a no-op.
         /// </summary>
         private int _FFTargetMode = 128;

        private string _MsgBoxTitle;
        private IResourceProvider _ResourceProvider;
        /// <summary>
        /// Set by SetUserOutputType from the device widget. Execute also reads it on the instance
        /// returned by GetOrCreateOperation to decide whether a later press aborts.
        /// </summary>
        public AppConstants.MVOutputState MVOutputState;
        private IWidgetController _Controller;
        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controller">Controller</param>
        public MVStartOperation(IWidgetController controller)
            : base(controller)
        {
            // Store controller param
            _Controller = controller;
            _ResourceProvider = controller.ResourceProvider;
            // Set default flags
            MVStarted = false;
            IsOnlineMV = controller.Device.IsFeatureEnabled("IsOnlineMV");
            IsHARTDevice = controller.Device.IsFeatureEnabled("IsHARTDevice");
            IsFFDevice = controller.Device.IsFeatureEnabled("IsFFDevice");//checks whether the device is FF device or not
            // Online verification uses a different title key; the title is shared by most message
            // boxes in this class.
            if (IsOnlineMV)
            {
                _MsgBoxTitle = _ResourceProvider.GetString("Meter_Verfication");
            }
            else { _MsgBoxTitle = _ResourceProvider.GetString("MV_Label"); }
        }

        #endregion

        #region Base Overrides

        /// <summary>
        /// Perform the operation
        /// </summary>
        public bool Execute()
        {
            // Looks up the registered instance of this operation by name. Its MVOutputState
            // decides the abort branch, and a null result lets the abort run.
            MVStartOperation operation = (_Controller as WidgetController).GetOrCreateOperation("MVStartOperation") as MVStartOperation;
           // The first press starts the run. MVStarted becomes true only when StartMV returns
           // true, and after that later presses go to the abort branch.
           if (!MVStarted)
            {
                // Get control
                ButtonControl startCtrl = _Controller.GetControl("StartMV") as ButtonControl;
                // Disabled before StartMV so the button can't be pressed again while the prompts
                // and writes run; it is re-enabled only when the start fails.
                startCtrl.Enabled = false;

                // Start MeterVerification
                if (StartMV())
                {
                    MVStarted = true;
                }
                else
                {
                    // Start failed
                    Mouse.OverrideCursor = Cursors.Arrow;
                    startCtrl.Enabled = true;
                }
            }
            // For hart and FF LMV MV with transmitter
            else if (!IsFFDevice || operation == null || operation.MVOutputState != AppConstants.MVOutputState.Normal)      //Skip this else part for FF device in Normal Mode
            {
                //Get control
                ButtonControl abortCtrl = _Controller.GetControl("AbortMV") as ButtonControl;
                // Reached for HART devices, or for FF devices whose output state is Hold or Fault.
                // An FF run in Normal falls through, and Execute just returns true.
                abortCtrl.Enabled = false;

                // The wait cursor goes back to Arrow only when the abort fails; after a good abort
                // it stays set.
                Mouse.OverrideCursor = Cursors.Wait;
                if (!AbortMV())
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    abortCtrl.Enabled = true;
                }
            }

            // Returns true on every path; a failed start or abort shows only through dialogs and
            // the re-enabled buttons.
            return true;
        }

        #endregion

        public void SetUserOutputType()
        {
            // The three checks run in order, and each one overrides the one before. So Fault beats
            // Hold and Hold beats Normal: ContinueMeasuring and OutputsatFault both true gives
            // Fault. If none is true, the field keeps its previous value.
            if (Convert.ToBoolean(_DeviceWidget.GetValue("ContinueMeasuring")))
            {
                MVOutputState = AppConstants.MVOutputState.Normal;
            }
            if (Convert.ToBoolean(_DeviceWidget.GetValue("OutputsHeldatLMV")))
            {
                MVOutputState = AppConstants.MVOutputState.Hold;
            }
            if (Convert.ToBoolean(_DeviceWidget.GetValue("OutputsatFault")))
            {
                MVOutputState = AppConstants.MVOutputState.Fault;
            }
        }

        #region Private Functions
        public bool ResetDiagnosticTargetModeToOOS()
        {
            string sMsg;
            // Writes the saved mode back only when the earlier read found something other than
            // 128; the default 128 means nothing was changed.
            if (_FFTargetMode != 128)   // If target mode is not OOS
            {
                StatusCode sc = Device.Write("FFBlockModeTarget", _FFTargetMode);
                // On a failed write it returns false without the reset audit entry; StartMV
                // ignores this result and returns false either way.
                if (!StatusCode.IsGood(sc))
                {
                    Log.Error("Failed to write FFBlockModeTarget to Auto mode");
                    sMsg = _ResourceProvider.GetString("FailedAutomaticMode");
                    AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", sMsg);
                    return false;
                }
                sMsg = _ResourceProvider.GetString("DiagnosticBlockReset");
                AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", sMsg);
            }
            return true;
        }
        private bool SetDiagnosticTargetModeToOOS()
        {
            /* Set OOS mode for diagnostic block.
             *              1. Read diagnostic target mode from transmitter. If the value is OOS mode then proceed with the dialog,
             *              else ask for user consent to move the transmitter to OOS mode.
             *              2. Display the warning dialog to inform user that diagnostic block will be in OOS mode.
             *              3. Once target mode is OOS start/continue with verification.
             * 
             */
            string sMsg = "";
            object val = null;

            // A failed read stops the start before any prompt, and _FFTargetMode keeps its
            // previous value.
            StatusCode result = Device.Read("FFBlockModeTarget", out val);
            if (!StatusCode.IsGood(result))
            {
                Log.Error("Failed to read FFBlockModeTarget Item");
                return false;
            }
            Log.Debug("FF Target Mode Value = " + val.ToString());
            _FFTargetMode = Convert.ToInt16(val);
            int lNumber = _FFTargetMode;
            // Only bit 0x80 is tested, so any mode with that bit set counts as OOS. For example,
            // 136 & 0x80 = 128 skips the prompt, while 8 & 0x80 = 0 asks the user. _FFTargetMode
            // keeps the full value for the later restore.
            lNumber &= 0x80;
            bool bOOSMode = (lNumber == 128 ? true : false);
            //Set to OOS target mode
            if (!bOOSMode)
            {

                DPIMessageBoxResults msgBoxResults = DPIMessageBoxResults.No;
                // Invoke is synchronous, so msgBoxResults holds the user's answer when the next
                // line runs; it starts as No, so any result other than Yes is not needed to
                // refuse.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() => msgBoxResults = DPIMessageBox.Show(_ResourceProvider.GetString(IsOnlineMV ? "SMV_DiagnosticBlockWillBeOOS" : "MV_DiagnosticBlockWillBeOOS"), _MsgBoxTitle, DPIMessageBoxButtons.YesNo, MessageBoxImage.Question)));
                if (msgBoxResults == DPIMessageBoxResults.No)
                {
                    return false;
                }

                // Writes exactly 128 rather than setting the bit in the current value.
                result = Device.Write("FFBlockModeTarget", 128);

                if (!StatusCode.IsGood(result))
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() => DPIMessageBox.Show(_ResourceProvider.GetString("FailedToSetDiagnosticBlock"), _MsgBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Error)));
                    Log.Error("Failed to set the diagnostic block to Out Of Service (OOS) mode");
                    sMsg = _ResourceProvider.GetString("FailedDiagnosticBlockToOOS");
                    AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", sMsg);
                    return false;
                }
                // The successful change is audited; StartMV then continues to its own warning
                // prompt.
                sMsg = _ResourceProvider.GetString("DiagBlockOOS");
                AuditTrail.WriteEventLog("2EE22080-B98C-11d4-9886-00C04F0C7EC6", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", sMsg);
                Log.Debug("FF Target Mode set to OOS mode successfully");
            }
            return true;
        }


        /// <summary>
        /// Start MeterVerification
        /// </summary>
        public bool StartMV()
        {
            // Both values are filled by the switch below from MVOutputState; their defaults of 0
            // stay only if the state matches none of the three cases.
            int fcfMode = 0; //stiffness mode
            int OutputStateDuringFCFV = 0; //for HART device
            // Refreshes MVOutputState from the device widget so each start uses the current
            // selection.
            SetUserOutputType();
            string strWarningMsg = "";
            string sMsg = "";

            switch (this.MVOutputState)
            {
                case AppConstants.MVOutputState.Normal:
                    // Normal needs no warning. HART devices get mode 6 and others get 1, so an FF
                    // device in Normal writes EnableFRFVerification = 1.
                    fcfMode = IsHARTDevice ? 6 : 1;
                    OutputStateDuringFCFV = 0;
                    break;
                case AppConstants.MVOutputState.Hold:
                    // Hold and Fault both use mode 1. They differ only in OutputStateDuringFCFV (0
                    // for Hold, 1 for Fault) and in the warning text.
                    strWarningMsg = _ResourceProvider.GetString(IsOnlineMV ? "SMV_LMVOutputWarningMsg" : "MV_LMVOutputWarningMsg");
                    fcfMode = 1;
                    OutputStateDuringFCFV = 0; //Hold
                    break;
                case AppConstants.MVOutputState.Fault:
                    strWarningMsg = _ResourceProvider.GetString(IsOnlineMV ? "SMV_FaultOutputWarningMsg" : "MV_FaultOutputWarningMsg");
                    fcfMode = 1;
                    OutputStateDuringFCFV = 1; //Fault
                    break;
            }
            // Items are collected here and sent in one write below, so apart from the FF block
            // mode write nothing reaches the device before the user confirms.
            ItemValueCollection itemValues = new ItemValueCollection();
            if (IsHARTDevice)
            {
                itemValues.Add(new ItemValue("EnableFCFVerification", fcfMode));
                // HART starts also set the stiffness limit to 0.04, the same value AbortMV writes.
                itemValues.Add(new ItemValue("StiffnessLimitSetpoint", .04));
                itemValues.Add(new ItemValue("OutputStateDuringFCFV", OutputStateDuringFCFV));
            }
            if (IsFFDevice)
            {
                // FF Normal runs write only the FRF item and leave the diagnostic block mode
                // untouched.
                if (this.MVOutputState == AppConstants.MVOutputState.Normal) //Normal
                {
                    itemValues.Add(new ItemValue("EnableFRFVerification", fcfMode));
                }
                else //Hold or Fault
                {
                    itemValues.Add(new ItemValue("OutputStateDuringFCFV", OutputStateDuringFCFV));
                    itemValues.Add(new ItemValue("EnableFCFVerification", fcfMode));

                    // On FF the block is switched to OOS before the warning is shown, so if the
                    // user then declines or the start fails, the saved target mode is written back.
                    if (!SetDiagnosticTargetModeToOOS()) { return false; }
                }
            }
            // Only Hold and Fault set a warning, so Normal starts skip this prompt.
            if (strWarningMsg != "")
            {
                DPIMessageBoxResults results = DPIMessageBoxResults.No;
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() => results = DPIMessageBox.Show(strWarningMsg, _MsgBoxTitle, DPIMessageBoxButtons.YesNo, MessageBoxImage.Warning)));
                if (results == DPIMessageBoxResults.No)
                {
                    if (IsFFDevice && this.MVOutputState != AppConstants.MVOutputState.Normal) { ResetDiagnosticTargetModeToOOS(); }
                    return false;
                }
            }

            // The cursor is set through the dispatcher so the change happens on the UI thread. It
            // is reset to Arrow on the failure paths and left as Wait after a successful start.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new System.Action(() => Mouse.OverrideCursor = Cursors.Wait));

            ItemResultCollection results2 = null;
            DiagnosticInfoCollection diag = null;

            StatusCode sc = Device.Write(new OperationContext(), itemValues, out results2, out diag);
            // Checked before the general IsGood test, so this code gets the WriteAccessDeniedError
            // message with its own title instead of the generic failure, and no audit entry.
            if (sc.Code == 5110)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                   new System.Action(() =>
                   {
                       System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
                       DPIMessageBox.Show(base.ResourceProvider.GetString("WriteAccessDeniedError"), base.ResourceProvider.GetString("MVSnapOnVersion"), DPIMessageBoxButtons.OK, MessageBoxImage.Error);
                   }));
                if (IsFFDevice && this.MVOutputState != AppConstants.MVOutputState.Normal) { ResetDiagnosticTargetModeToOOS(); }
                return false;
            }

            if (!StatusCode.IsGood(sc))
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new System.Action(() =>
                {
                    System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
                    DPIMessageBox.Show(_ResourceProvider.GetString("MVFailedToStartMsg"), _MsgBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Error);
                }));
                sMsg = _ResourceProvider.GetString("MVFailedToStartMsg");
                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", sMsg);
                if (IsFFDevice && this.MVOutputState != AppConstants.MVOutputState.Normal) { ResetDiagnosticTargetModeToOOS(); }
                return false;
            }

            // Only a fully good write reaches here; Execute sets MVStarted from this true result.
            sMsg = _ResourceProvider.GetString("MVStarted");
            AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", sMsg);
            Log.Debug("MeterVerification started successfully!!");
            return true;
        }

        /// <summary>
        /// Abort Meter Verification
        /// </summary>
        private bool AbortMV()
        {
            // EnableFCFVerification is set to 0 for every device type. HART devices also get the
            // output state and stiffness limit that StartMV writes for Normal.
            ItemValueCollection itemVals = new ItemValueCollection();
            itemVals.Add(new ItemValue("EnableFCFVerification", 0));

            if (IsHARTDevice)
            {
                itemVals.Add(new ItemValue("OutputStateDuringFCFV", 0));//If the aborted,set FCFV output state normal.
                itemVals.Add(new ItemValue("StiffnessLimitSetpoint", .04));//If the aborted,set early stiffness limit to default 0.04 HART specific
            }

            ItemResultCollection results = null;
            DiagnosticInfoCollection diag = null;

            StatusCode sc = Device.Write(new OperationContext(), itemVals, out results, out diag);
            // On failure nothing is audited and the progress bar is left as it is; Execute then
            // re-enables the Abort button.
            if (!StatusCode.IsGood(sc))
            {
                DPIMessageBox.Show(_Controller.ResourceProvider.GetString("failed_mv_abort_msg"), _MsgBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                return false;
            }
            string sMsg = _ResourceProvider.GetString("MVAborted");
            AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "82A7A795-91C7-11d5-A5B6-006008AF8E7D", sMsg);
            // The progress bar is cleared on the UI thread, and only after a good write and its
            // audit entry.
            ProgressBar PrgCtrl = _Controller.GetControl("AlgorithmProgress") as ProgressBar;
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                  new Action(() => { PrgCtrl.SetValue(0); }));
            return true;
        }
        #endregion
    }
}
