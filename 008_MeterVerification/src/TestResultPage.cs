/*
 * Shows the outcome of the previous meter verification run and sets which wizard buttons are
 * available. On Enter and ReEnter, LoadUI reads the device identity, the "IsOnlineMV" feature flag
 * and the previous run state from the method widget. From that state it fills the result text and
 * icon, the button state and the report availability note. Online devices offer the report for
 * passed and failed runs, other devices only for passed runs. Finish, Cancel and widget closing
 * close the report and chart controls before their base handling.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Controls;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using MVSnapOnDB;
using System.Windows.Forms;

namespace MeterVerification
{
    class TestResultPage : MethodPage
    {
        /// <summary>
        /// Cached by LoadUI; the setter methods read the flag again from the device instead of
        /// using this field.
        /// </summary>
        bool IsOnlineMV;
        private AMSDeviceIdentity _Identity;
        /// <summary>
        /// Read from the widget in LoadUI; it drives the text, icon and buttons, so it must be
        /// loaded before any setter runs.
        /// </summary>
        MVState MVRunState;
        public override void Enter()
        {
            base.Enter();
            LoadUI();
        }
        public override void ReEnter()
        {
            base.ReEnter();
            LoadUI();
        }
        private void LoadUI()
        {
            _Identity = this.Controller.Device.Identity as AMSDeviceIdentity;
            IsOnlineMV = this.Controller.Device.IsFeatureEnabled("IsOnlineMV");
            MethodWidget oWizard = this.Controller.Widget as MethodWidget;
            // Must run before the three setters below, which all branch on MVRunState.
            MVRunState = oWizard.GetPreviousRunState();
            SetLastMVResultStatus();
            SetButtonState();
            SetReportAvailStatus();
        }

        private void SetReportAvailStatus()
        {
            string text = "";
            // Online: passed or failed shows the report-available text, device abort shows the
            // not-available text, and any other state leaves the text empty. Offline, only passed
            // shows the available text.
            if (this.Controller.Device.IsFeatureEnabled("IsOnlineMV"))
            {
                if (MVRunState == MVState.Passed || MVRunState == MVState.Failed)
                {
                    text = this.Controller.ResourceProvider.GetString("ReportBackButtonAvail_Txt");
                }
                else if (MVRunState == MVState.DeviceAbort)
                {
                    text = this.Controller.ResourceProvider.GetString("ReportNotBackBtnAvail_Txt");
                }
            }
            else
            {
                if (MVRunState == MVState.Passed)
                {
                    text = this.Controller.ResourceProvider.GetString("ReportBackButtonAvail_Txt");
                }
                else
                {
                    text = this.Controller.ResourceProvider.GetString("ReportNotBackBtnAvail_Txt");
                }
            }
            StaticTextBlock _ReportAvailTxt = this.Controller.GetControl("ReportBAckBtnAvailTxt") as StaticTextBlock;
            _ReportAvailTxt.SetLabelText(text);
        }

        private void SetButtonState()
        {
            // Next is the default and stays in place in online mode when the state is none of
            // passed, failed or device abort; the checks below replace it.
            this.Wizard.SetButtonState(MethodPageButtonState.Next);
            if (this.Controller.Device.IsFeatureEnabled("IsOnlineMV"))
            {
                if (MVRunState == MVState.Passed || MVRunState == MVState.Failed)
                {
                    this.Wizard.SetButtonState(MethodPageButtonState.BackNext);
                }

                if (MVRunState == MVState.DeviceAbort)
                {
                    this.Wizard.SetButtonState(MethodPageButtonState.Back);
                }
            }
            else
            {
                // Offline, any state other than passed, failed included, offers Back only.
                if (MVRunState == MVState.Passed)
                {
                    this.Wizard.SetButtonState(MethodPageButtonState.BackNext);
                }
                else
                {
                    this.Wizard.SetButtonState(MethodPageButtonState.Back);
                }
            }
        }

        private void SetLastMVResultStatus()
        {
            string text = "";
            ImageControl _Image = this.Controller.GetControl("LastMVResultImg") as ImageControl;
            System.Windows.Media.Imaging.BitmapImage mboBitmapImage = new System.Windows.Media.Imaging.BitmapImage();
            // UriSource can only be assigned between BeginInit and EndInit, so each branch sets
            // it before EndInit below, which runs only when a branch has set it.
            mboBitmapImage.BeginInit();

            StaticTextBlock _ResutTxt = this.Controller.GetControl("LastMVResultTxt") as StaticTextBlock;
            // Failed and device abort share the error icon and differ only in their text.
            if (MVRunState == MVState.Passed)
            {
                text = this.Controller.ResourceProvider.GetString("MV_Passed_Text");
                mboBitmapImage.UriSource = new Uri("/MeterVerification;component/AppData/Images/TickMark.ico", UriKind.Relative);

            }
            else if (MVRunState == MVState.Failed)
            {
                text = this.Controller.ResourceProvider.GetString("MV_Failed_Resut_Text");
                mboBitmapImage.UriSource = new Uri("/MeterVerification;component/AppData/Images/ErrorIcon.png", UriKind.Relative);              
            }
            else if (MVRunState == MVState.DeviceAbort)
            {
                text = this.Controller.ResourceProvider.GetString("Meter_Abort_Result_Text");
                mboBitmapImage.UriSource = new Uri("/MeterVerification;component/AppData/Images/ErrorIcon.png", UriKind.Relative);
            }
            // UriSource stays null when the state matched no branch; then the image is cleared and
            // the text is set to empty.
            if (mboBitmapImage.UriSource != null)
            {
                mboBitmapImage.EndInit();
                _Image.Source = mboBitmapImage;
            }
            else
            {
                _Image.Source = null;
            }
            _ResutTxt.SetLabelText(text); 
            
        }

        public override void OnNext(LoadNextCallback callback)
        {
            // When leaving forward, Back is set before the base handling moves to the next page.
            this.Wizard.SetButtonState(MethodPageButtonState.Back);
            base.OnNext(callback);
        }

        public override void OnBack()
        {
            // Sets Back and Next without calling the base handler.
            this.Wizard.SetButtonState(MethodPageButtonState.BackNext);
        }
 
         void ChartControl_Loaded(object sender, RoutedEventArgs e)
        {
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

        public override void OnCancel()
        {
            CloseMVReport();
            base.OnCancel();                         
        }

        /// <summary>
        /// Same lookup as on the report page: closes whichever of the report and chart controls
        /// exists and discards any exception.
        /// </summary>
        private void CloseMVReport()
        {
            try
            {
                IControl ControlReport = this.Controller.GetControl("MVReport");
                IControl ControlGraph = this.Controller.GetControl("MVGraphImg");
                if (ControlReport != null)
                {
                    MVReportControl _Report = ControlReport as MVReportControl;
                    _Report.Close();
                }

                if (ControlGraph != null)
                {
                    MVChartControl _Graph = ControlGraph as MVChartControl;
                    _Graph.Close();
                }
            }
            catch (Exception ex)
            {
                                  
            }
        }
    }
    
}
