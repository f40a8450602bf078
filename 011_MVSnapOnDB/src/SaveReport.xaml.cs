using System;
using System.IO;
using System.Windows;

namespace MVSnapOnDB
{
    /// <summary>
    /// Asks for a folder and saves the report shown in an MVReportWindow there as Report.PDF and
    /// Report.csv.
    /// </summary>
    public partial class SaveReport : Window, IDisposable
    {
        private MVReportWindow _ReportWindow;

        public SaveReport(MVReportWindow reportWindow)
        {
            InitializeComponent();
            _ReportWindow = reportWindow;
            if (reportWindow.ResourceProvider != null)
            {
                Save.Content = reportWindow.ResourceProvider.GetString("SaveReport");
                Cancel.Content = reportWindow.ResourceProvider.GetString("Close");
            }
        }

        /// <summary>
        /// The folder the report is saved to.
        /// </summary>
        public string Folder
        {
            get { return FolderText.Text; }
            set { FolderText.Text = value; }
        }

        /// <summary>
        /// Saves the report into Folder. Returns false, saving nothing, when no existing folder is
        /// given or the PDF could not be written.
        /// </summary>
        public bool SaveMVReport()
        {
            if (string.IsNullOrEmpty(Folder) || !Directory.Exists(Folder))
            {
                return false;
            }
            if (!_ReportWindow.SaveReportToPDF(Folder))
            {
                return false;
            }
            _ReportWindow.ExportCSV(Folder);
            return true;
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = Folder;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Folder = dialog.SelectedPath;
                }
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (SaveMVReport())
            {
                Close();
            }
        }

        public void Dispose()
        {
            _ReportWindow = null;
        }
    }
}
