using System;
using SOLRELIO.Controls;
using SOLRELIO.UI;
using MVSnapOnDB;

namespace MeterVerification
{
    /// <summary>
    /// Previous Test Report Method Page
    /// </summary>
    internal class PreviousTestReport : MethodPage
    {

        #region Overrides

        /// <summary>
        /// Enters the page.
        /// </summary>
        public override void Enter()
        {
            // Nothing extra is done on entry; the override only passes through to the base page.
            base.Enter();
        }

        /// <summary>
        /// Executes the clicking of the next button on the page.
        /// </summary>
        /// <param name="callback">The callback that continues the method.</param>
        public override void OnNext(LoadNextCallback callback)
        {
            var items = (Controller as WidgetController).BindableItemCollection;
            // Next only moves the wizard on; the item collection read above is not used further.
            callback.Invoke();
        }

        /// <summary>
        /// Executes the clicking of the cancel button on the page.
        /// </summary>
        public override void OnCancel()
        {
            // The report and chart are closed before the base cancel so their windows do not
            // outlive the method.
            CloseMVReport();
            base.OnCancel();
        }

        /// <summary>
        /// Notifies when a widget is closing.
        /// </summary>
        public override void WidgetClosing()
        {
            // Closing the widget by other means must also close the report and chart windows.
            CloseMVReport();
            base.WidgetClosing();
        }

        /// <summary>
        /// Finish's the method.
        /// </summary>
        public override void OnFinish()
        {

            // The report is saved from the MVReport control of the ViewPreviousTestResults widget
            // before the controls are closed, since closing them first would leave nothing to
            // save.
            SaveReport saveReport = new SaveReport("ViewPreviousTestResults", "MVReport", Controller);

            saveReport.Save();
            CloseMVReport();
        }
        private void CloseMVReport()
        {
            // Closing is best effort: any failure is swallowed so cancel, finish and widget
            // closing still go ahead.
            try
            {
                IControl mvReport = Controller.GetControl("MVReport");
                IControl mvChart = Controller.GetControl("MVGraphImg");

                if (mvReport != null)
                {
                    MVReportControl reportControl = mvReport as MVReportControl;
                    reportControl.Close();
                }

                if (mvChart != null)
                {
                    MVChartControl chartControl = mvChart as MVChartControl;
                    chartControl.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Executes the clicking of the back button on the page.
        /// </summary>
        public override void OnBack()
        {
            // Back does not leave the page; it only resets the wizard buttons to the Next state.
            Wizard.SetButtonState(MethodPageButtonState.NextState);
        }

        #endregion

    }
}
