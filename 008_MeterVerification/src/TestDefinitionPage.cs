/*
 * Wizard page for the test details: owner, contact, company, telephone, test name and note. On
 * entry it pre-fills these from the customer-info report when that report came from the device. On
 * Next it clears hot flags, chooses the buttons from the previous run's state, copies the test
 * name and note into read-only items, and then continues. On Back it shows the previous online
 * run's zero offset and enables viewing previous results.
 */
using System;
using System.Linq;
using SOLRELIO.UI;
using SOLRELIO.DortaTro;
using MVSnapOnDB;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Controls;
namespace MeterVerification
{
    class TestDefinitionPage : MethodPage
    {
        /// <summary>
        /// Set in Enter and dereferenced in OnNext, so the page must be entered before Next is
        /// handled.
        /// </summary>
        MethodWidget _MethodWidget;

        public override void Enter()
        {
            base.Enter();
            _MethodWidget = Controller.Widget as MethodWidget;
            Wizard.SetButtonState(MethodPageButtonState.Back | MethodPageButtonState.Cancel);
            UpdateScreen();
        }
        /// <summary>
        /// This screen is used to fill test deatils from the device, if configured
        /// </summary>
        private void UpdateScreen()
        {
            AMSDeviceIdentity devInfo = Controller.Device.Identity as AMSDeviceIdentity;
            // With no report, the fields keep whatever values they already hold.
            MVReport MVReport = App.MeterVerificationContext.GetCustomerInfoReport(devInfo.DeviceID, devInfo.SensorSerialNumber);
            if (MVReport == null)
                return;

            // Only device-sourced reports pre-fill; any other source type leaves the fields
            // untouched.
            if (MVReport.SourceType == (int)ConfigSourceType.Device && MVReport.SourceType != null)
            {
                MVTestInfo testInfo = App.MeterVerificationContext.GetTestInfo(MVReport);
                if (testInfo == null)
                    return;

                // Null properties are skipped, so existing values survive, but empty strings are
                // written through.
                if (testInfo.InstrumentOwner != null)
                    Controller.SetValue("InstrumentOwner", testInfo.InstrumentOwner);

                if (testInfo.TestedBy != null)
                    Controller.SetValue("ContactName", testInfo.TestedBy);

                if (testInfo.Company != null)
                    Controller.SetValue("CompanyName", testInfo.Company);

                if (testInfo.Telephone != null)
                    Controller.SetValue("Telephone", testInfo.Telephone);

                if (testInfo.TestName != null)
                    Controller.SetValue("TestName", testInfo.TestName);

                if (testInfo.Note != null)
                    Controller.SetValue("NoteText", testInfo.Note);
            }
        }

        public override void OnNext(LoadNextCallback callback)
        {
            // These are the same item names UpdateScreen fills and the scheduler operation reads.
            string[] controlNameCollection = { "InstrumentOwner", "ContactName", "CompanyName", "Telephone", "TestName", "NoteText" };
            foreach (string controlName in controlNameCollection)
            {
                DataItem dataItem = Controller.GetItem(controlName) as DataItem;
                if (dataItem.IsHot)
                {
                    Controller.ClearHotItem(controlName);
                }
            }
            // Defaults to Cancel only. It widens to Back and Cancel once the previous run has
            // finished; with online verification enabled, a device abort also counts as finished.
            Wizard.SetButtonState(MethodPageButtonState.Cancel);

            MVState _MVState = _MethodWidget.GetPreviousRunState();
            if (Controller.Device.IsFeatureEnabled("IsOnlineMV"))
            {
                if (_MVState == MVState.Passed || _MVState == MVState.Failed || _MVState == MVState.DeviceAbort)
                {
                    Wizard.SetButtonState(MethodPageButtonState.Back | MethodPageButtonState.Cancel);
                }
            }
            else
            {
                if (_MVState == MVState.Passed || _MVState == MVState.Failed)
                {
                    Wizard.SetButtonState(MethodPageButtonState.Back | MethodPageButtonState.Cancel);
                }
            }

            DataItem testNameDataItem = Controller.GetItem("TestName");
            DataItem noteTextDataItem = Controller.GetItem("NoteText");

            DataItem readOnlyTestNameDataItem = Controller.GetItem("ReadOnlyTestName");
            DataItem readOnlyNoteTextDataItem = Controller.GetItem("ReadOnlyNoteText");

            if (testNameDataItem != null)
            {
                string testName;
                testName = Convert.ToString(testNameDataItem.Value);
                // Whitespace-only text counts as blank and shows the fixed English text "Not
                // Configured".
                if (string.IsNullOrWhiteSpace(testName))
                    testName = "Not Configured";
                if (readOnlyTestNameDataItem != null)
                    readOnlyTestNameDataItem.SetValue(testName);
               

            }
            if (noteTextDataItem != null)
            {
                string NoteText;
                NoteText = Convert.ToString(noteTextDataItem.Value);
                if (string.IsNullOrWhiteSpace(NoteText))
                    NoteText = "Not Configured";

                if (readOnlyNoteTextDataItem != null)
                    readOnlyNoteTextDataItem.SetValue(NoteText);
            }
            // Called last, so the read-only items are already updated when the next page loads.
            callback.Invoke();
        }

        public override void OnCancel()
        {
            base.OnCancel();
        }

        public override void OnBack()
        {
                Wizard.SetButtonState(MethodPageButtonState.Back);

            MVHistoryDataLog historyDataLog = new MVHistoryDataLog(App.MeterVerificationContext, Controller.Device, false);
            //get previous report for online
            if (historyDataLog.OnlineMaxRunNumber != 0)
            {
                AMSDeviceIdentity devInfo = Controller.Device.Identity as AMSDeviceIdentity;
                MVReport mvReport = App.MeterVerificationContext.GetReport(devInfo.DeviceID, devInfo.SensorSerialNumber, historyDataLog.OnlineMaxRunNumber);
                SetPreviousZeroVal(mvReport);
                var viewMV = Controller.GetControl("ViewPreviousButtonResults") as ButtonControl;
                viewMV.Enabled = true;
            }
        }

        public void SetPreviousZeroVal(MVReport mvReport)
        {
            // Reports with the Default source type are skipped; the PrevTestZero control appears
            // only when the stored offset is non-empty.
            if (mvReport.SourceType != (int)ConfigSourceType.Default)
            {
                var flowsignalOffset = App.MeterVerificationContext.GetMVData(mvReport, "FlowSignalOffsetAtZeroFlow");
                if (!string.IsNullOrEmpty(flowsignalOffset.Value))
                {
                    Controller.ShowControl(Controller.GetControl("PrevTestZero"));
                    Controller.SetUserValue("PrevTestZero", flowsignalOffset.Value);
                }
            }
        }
    }
}
