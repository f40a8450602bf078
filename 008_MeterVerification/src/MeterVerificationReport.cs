/*
 * Provides the final report page of the meter verification wizard and the helper that writes the
 * report to disk. On Finish the page writes an audit entry and uses SaveReport to export the
 * "MVReport" control as CSV and PDF into a per-device folder. It then closes the report and chart
 * controls. Cancel logs an audit entry and closes them, and widget closing only closes them.
 * SaveReport must look up the report control before the folder path is built, because the path
 * ends with the report's run number.
 */
using System;
using System.Text;
using SOLRELIO.UI;
using SOLRELIO.Controls;
using System.Windows;
using System.Windows.Controls;
using MVSnapOnDB;
using SOLRELIO.DortaTro;

namespace MeterVerification
{
    class TestReportPage : MethodPage
    {
        public override void Enter()
        {
            base.Enter();
        }
        /// <summary>
        /// Continues the wizard at once by invoking the callback.
        /// </summary>
        public override void OnNext(LoadNextCallback callback)
        {
            var ResultCollection = (this.Controller as WidgetController).BindableItemCollection;            
            callback.Invoke();
        }

        public override void OnCancel()
        {
            //LOG ENTRY
            AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D",
            "2A41ADC0-9266-11d5-A5B7-006008AF8E7D",this.Controller.ResourceProvider.GetString("AuditTrailMVSnapExit"));
            // The report and chart controls are closed before the base cancel handling runs.
            CloseMVReport();
            base.OnCancel();
        }

        public override void OnFinish()
        {
            //LOG ENTRY
            AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D",
            "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", this.Controller.ResourceProvider.GetString("AuditTrailMVSnapExit"));
            // The wizard name is used only as the caption of the error box, while the control name
            // selects which report control is exported.
            SaveReport mVReport = new SaveReport("MeterWidgetVerification", "MVReport", Controller);
            mVReport.Save();
            CloseMVReport();
        }

        public override void WidgetClosing()
        {
            CloseMVReport();
            base.WidgetClosing();
        }

        /// <summary>
        /// Looks up both controls by name and closes whichever exists; any exception while doing so
        /// is caught and discarded, so the calling handler still reaches its base step.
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
            catch (Exception)
            {

            }
        }

        public override void OnBack()
        {
            base.OnBack();
            // Back and Next are set after the base step, so this page's button state replaces
            // whatever the base handling set.
            this.Wizard.SetButtonState(MethodPageButtonState.BackNext);
        }
    }

    public class SaveReport
    {
        string _Wizardname = string.Empty;
        string _Controlname = string.Empty;
        IWidgetController _Controller;
        MVReportControl _MvReport;

        public SaveReport(string Wizardname, string ControlName, IWidgetController Controller)
        {
            _Wizardname = Wizardname;
            _Controlname = ControlName;
            _Controller = Controller;
        }

        public void Save()
        {
            try
            {               
                IWidgetController Wizard = _Controller.Device.GetWidget(_Wizardname);
                IControl Control = _Controller.GetControl(_Controlname);
                _MvReport = Control as MVReportControl; 
                // Must follow the assignment of _MvReport, since the folder name includes its
                // RunNumber.
                string FolderPath = GetOrCreateFolderPath();
                _MvReport.ExportCSV(FolderPath);
                // Runs after the CSV export; the audit entry below is written only when both
                // exports finish without throwing.
                _MvReport.SaveReportToPDF(FolderPath);
                //LOG ENTRY
                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D",
                   "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", _Controller.ResourceProvider.GetString("AuditTrailReportSaved"));
            }
            catch (Exception ex)
            {
                // Any failure in the lookup, folder creation or export is shown in an error box
                // captioned with the wizard name, and nothing is rethrown.
                System.Windows.MessageBox.Show(ex.Message, _Wizardname, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private string GetOrCreateFolderPath()
        {
            AMSDeviceIdentity _Identity = this._Controller.Device.Identity as AMSDeviceIdentity;
            // Example: device tag FT-101, sensor serial 12345 and run number 7 give the
            // application path followed by \Meter Verification\FT-101-12345-7.
            string FolderPath = SnapOnApplication.Path + "\\Meter Verification\\" + this._Controller.Device.Identity.DeviceTag + "-" + _Identity.SensorSerialNumber + "-" + _MvReport.RunNumber; ;
            // CreateDirectory also builds any missing parent folders; an existing folder is reused
            // as it is.
            if (!System.IO.Directory.Exists(FolderPath))
            {
                System.IO.Directory.CreateDirectory(FolderPath);
            }
            return FolderPath;
        }
    }
}
