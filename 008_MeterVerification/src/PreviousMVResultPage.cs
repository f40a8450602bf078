/*
 * Shows the outcome of earlier meter verification runs for the current device and sensor when the
 * wizard page is entered: the latest report's result or abort state, whether any usable report
 * exists, and a graph of test results. Report data comes from App.MeterVerificationContext, keyed
 * by the device ID and sensor serial number. Whether a usable report exists decides the wizard
 * button state. The report and graph controls are closed on cancel, finish or widget closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Controls;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO;
using SOLRELIO.DortaTro;
using MVSnapOnDB;
using System.Data;
using SOLRELIO.Client;
using SOLRELIO.UI;
using System.Windows.Media.Imaging;

namespace MeterVerification
{
    class PreviousMVResultPage:MethodPage
    {
        SOLRELIO.DortaTro.AMSDeviceIdentity _Identity;
        private bool IsOnlineMV;

        /// <summary>
        /// _Identity and IsOnlineMV are set first because the three calls after base.Enter read
        /// them.
        /// </summary>
        public override void Enter()
        {
            base.Enter();
            _Identity = Controller.Device.Identity as AMSDeviceIdentity;
            IsOnlineMV = Controller.Device.IsFeatureEnabled("IsOnlineMV");
            SetLastMVResultStatus();
            SetReportAvailStatus();
            LoadGraph();
        }


        /// <summary>
        /// Passes the chart object from the MVGraphImg control to an MVTestResult, built with the
        /// MeterWidgetVerification widget and the device identity, and then loads it.
        /// </summary>
        private void LoadGraph()
        {
            IWidgetController xmv = Controller.Device.GetWidget("MeterWidgetVerification");

            IControl MVBarGraph = Controller.GetControl("MVGraphImg");
            MVChartControl GraphImg = MVBarGraph as MVChartControl;
            Gigasoft.ProEssentials.Pego Chart = GraphImg.GetPego();
            MVTestResult MV_Graph = new MVTestResult(Chart, Controller.Device, xmv, _Identity.DeviceID, _Identity.SensorSerialNumber, App.MeterVerificationContext);
            MV_Graph.Load();
        }

        public override void OnNext(LoadNextCallback callback)
        {
            IEnumerable<IControl> Controls = (Controller as WidgetController).BindableItemCollection;

            // Only Next is left enabled before the callback lets the wizard move on.
            Wizard.SetButtonState(MethodPageButtonState.NextOnly);
            callback();
        }

        public override void OnCancel()
        {
            CloseMVReport();
            base.OnCancel();
        }

        public override void OnFinish()
        {
            CloseMVReport();
            base.OnFinish();
        }

        public override void WidgetClosing()
        {
            CloseMVReport();
            base.WidgetClosing();
        }

        /// <summary>
        /// Shared by cancel, finish and widget closing. Each control is closed only if it is
        /// present, and any exception is swallowed so the base handler that follows still runs.
        /// </summary>
        private void CloseMVReport()
        {
            try
            {
                IControl MVBarGraph = Controller.GetControl("MVReport");
                IControl MVGraph = Controller.GetControl("MVGraphImg");

                if (MVBarGraph != null)
                {
                    MVReportControl MVBarReport = MVBarGraph as MVReportControl;
                    MVBarReport.Close();
                }
                if (MVGraph != null)
                {
                    MVChartControl MVGraphImg = MVGraph as MVChartControl;
                    MVGraphImg.Close();
                }
            }
            catch (Exception) { }
        }

        private void SetLastMVResultStatus()
        {
            // Nothing on the page changes when no report exists for this device and sensor.
            MVReport report = App.MeterVerificationContext.GetLatestReport(_Identity.DeviceID, _Identity.SensorSerialNumber);
            if (report == null)
                return;
            MVData abortdata = App.MeterVerificationContext.GetMVData(report, "AbortCode");
            // Convert.ToInt16 turns a missing AbortCode value into 0, so a report without one
            // counts as not aborted.
            int abortCode = Convert.ToInt16(abortdata == null ? null : abortdata.Value);
            bool? result = report.Result;

            string ResultTxt = "";
            ImageControl ResultIcon = Controller.GetControl("PrevLastMVResultImg") as ImageControl;
            BitmapImage Source = new BitmapImage();
            Source.BeginInit();

            StaticTextBlock PrevLastMVResult = Controller.GetControl("PrevLastMVResultTxt") as StaticTextBlock;
            // Abort code 0 shows pass or fail from the report result: true gives MV_Passed_Text
            // with the tick icon, and false gives MV_Failed_Resut_Text with the error icon. Code 1
            // sets neither text nor icon. Any other code shows the abort text with the error icon.
            if (abortCode == 0)
            {
                if (result.Value == true)
                {
                    ResultTxt = Controller.ResourceProvider.GetString(result == true ? "MV_Passed_Text" : "MV_Failed_Resut_Text");
                    Source.UriSource = new Uri("/MeterVerification;component/AppData/Images/TickMark.ico", UriKind.Relative);
                }
                else
                {
                    ResultTxt = Controller.ResourceProvider.GetString(result == true ? "MV_Passed_Text" : "MV_Failed_Resut_Text");
                    Source.UriSource = new Uri("/MeterVerification;component/AppData/Images/ErrorIcon.png", UriKind.Relative);
                }
            }
            else if (abortCode != 1)
            {
                ResultTxt = Controller.ResourceProvider.GetString("Meter_Abort_Result_Text");
                Source.UriSource = new Uri("/MeterVerification;component/AppData/Images/ErrorIcon.png", UriKind.Relative);
            }

            // EndInit and the icon update happen only when a branch chose an image. With abort
            // code 1 the previous icon stays and the label is set to empty text.
            if (Source.UriSource != null)
            {
                Source.EndInit();
                ResultIcon.Source = Source;
            }
            PrevLastMVResult.SetLabelText(ResultTxt);
        }

        private void SetReportAvailStatus()
        {
            bool reportArePresent = false;
            int FCFValidationCount;
            if (IsOnlineMV)
            {
                FCFValidationCount = Convert.ToInt16(Controller.GetValue("FCFVDatalog_RunNumber"));

            }
            else
            {
                FCFValidationCount = Convert.ToInt16(Controller.GetValue("FCFValidationCounter"));
            }
            List<MVReport> reports = App.MeterVerificationContext.GetReportCollection(_Identity.DeviceID, _Identity.SensorSerialNumber);
            List<MVData> abortDatas = App.MeterVerificationContext.GetMVDataListForName("AbortCode");
            // Scans every report for this device and sensor, skipping those whose SourceType is 0.
            // When online, any non-aborted report counts; otherwise the report must also have
            // passed. For example, online reports with abort codes 2 and 0 give true, while an
            // offline report with abort code 0 but Result false gives false.
            foreach (MVReport rep in reports)
            {                
                if (rep.SourceType == null || rep.SourceType != 0)
                {
                    MVData abortdata = null;
                    if (abortDatas != null && abortDatas.Count > 0)
                        abortdata = abortDatas.Where(I => I.ReportID == rep.ID).FirstOrDefault();
                    // A report without an AbortCode row reads as code 0, as an empty value does.
                    int abortCode = Convert.ToInt16(abortdata == null ? null : abortdata.Value);
                    bool? result = rep.Result;
                    if (IsOnlineMV)
                    {
                        if (abortCode == 0)
                            reportArePresent = true;
                    }
                    else
                    {
                        if (abortCode == 0 && result == true)
                            reportArePresent = true;
                    }
                }
                
            }

            string ReportAvailTxt = "";
            // Both buttons are enabled when a usable report exists. Otherwise only Next is
            // enabled, and the method widget's back button is turned off on the UI thread through
            // the dispatcher.
            if (reportArePresent == true)
            {
                Wizard.SetButtonState(MethodPageButtonState.Both);
                ReportAvailTxt = Controller.ResourceProvider.GetString("ReportAvail_Txt");
            }
            else
            {
                Wizard.SetButtonState(MethodPageButtonState.NextOnly);
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MethodWidget widget = Controller.Widget as MethodWidget;
                    widget.BackButtonState(false);
                }));
                
                ReportAvailTxt = Controller.ResourceProvider.GetString("ReportNotAvail_Txt");
            }

            StaticTextBlock lbl_Reportavail = Controller.GetControl("ReportAvailTxt") as StaticTextBlock;
            lbl_Reportavail.SetLabelText(ReportAvailTxt);
        }
    }
}
