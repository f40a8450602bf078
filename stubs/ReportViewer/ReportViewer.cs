// Stand-in for the report viewer control (Microsoft.Reporting.WinForms.ReportViewer, not served):
// a plain Windows Forms control holding its LocalReport. Only the members the SOLRELIO report windows use.
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public enum ZoomMode
    {
        PageWidth
    }

    public class ReportViewer : Control
    {
        public ReportViewer()
        {
            LocalReport = new LocalReport();
        }

        public LocalReport LocalReport { get; private set; }

        public ZoomMode ZoomMode { get; set; }

        public bool ShowFindControls { get; set; }

        /// <summary>Shows the report again from its current data sources and parameters.</summary>
        public void RefreshReport()
        {
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                LocalReport.Dispose();
            base.Dispose(disposing);
        }
    }
}
