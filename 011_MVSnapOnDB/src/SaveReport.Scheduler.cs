/*
 * Lets the owner read the chosen report destination through IsSaveReportToFolder,
 * SaveReportToFolderPath and GetFTPSettings. Apply does no testing itself: it raises
 * PropertyChanged under the name "OnApply", which the owner watches. The owner then writes
 * TestingStatus and ExceptionMessage, and each write redraws the result line.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using SOLRELIO.Localization;

namespace MVSnapOnDB
{
    /// <summary>
    /// The scheduler's use of the window: where reports are to be saved, a folder or an FTP server.
    /// Apply asks the owner (OnApply) to test the destination, which it does through the scheduler
    /// service and hands back as TestingStatus and ExceptionMessage.
    /// </summary>
    public partial class SaveReport : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept only so that ShowTestResult can fetch its localized texts after construction.
        /// </summary>
        private IResourceProvider _ResourceProvider;
        private bool _TestingStatus;
        private string _ExceptionMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        public SaveReport(IResourceProvider resourceProvider, bool schedulerSettings)
        {
            InitializeComponent();
            _ResourceProvider = resourceProvider;
            // With schedulerSettings true, the scheduler panel shows and the Save button is
            // hidden. With false, the panel is hidden and Save shows, which is the plain
            // folder-save layout.
            SchedulerPanel.Visibility = schedulerSettings ? Visibility.Visible : Visibility.Collapsed;
            Save.Visibility = schedulerSettings ? Visibility.Collapsed : Visibility.Visible;
            FolderOption.Content = resourceProvider.GetString("SaveReportToFolder");
            FtpOption.Content = resourceProvider.GetString("SaveReportToFTP");
            FtpHostLabel.Text = resourceProvider.GetString("FTPHost");
            FtpPortLabel.Text = resourceProvider.GetString("Port");
            FtpUserNameLabel.Text = resourceProvider.GetString("FTPUserName");
            FtpPasswordLabel.Text = resourceProvider.GetString("Password");
            FtpPathLabel.Text = resourceProvider.GetString("FTPPath");
            Apply.Content = resourceProvider.GetString("res_Apply");
            Cancel.Content = resourceProvider.GetString("Close");
        }

        public bool IsSaveReportToFolder()
        {
            // IsChecked is a nullable bool, so an unset option counts as not the folder option.
            return FolderOption.IsChecked == true;
        }

        public string SaveReportToFolderPath()
        {
            // Reads the same folder text box that the folder-save path fills by browsing.
            return Folder;
        }

        public Dictionary<string, string> GetFTPSettings()
        {
            // Every value is the raw text of its field, so an empty field gives an empty string
            // and Port is not parsed here. The owner reads these exact keys.
            return new Dictionary<string, string>()
            {
                { "FilePath", FtpPath.Text },
                { "Host", FtpHost.Text },
                { "Port", FtpPort.Text },
                { "UserName", FtpUserName.Text },
                { "Password", FtpPassword.Password }
            };
        }

        /// <summary>Whether the last test reached the destination.</summary>
        public bool TestingStatus
        {
            get { return _TestingStatus; }
            // Both setters redraw the text, so the order in which the owner sets status and
            // message does not change the final text.
            set { _TestingStatus = value; ShowTestResult(); }
        }

        /// <summary>What the last test reported when it failed.</summary>
        public string ExceptionMessage
        {
            get { return _ExceptionMessage; }
            // The message shows only while TestingStatus is false. For example, false with
            // "Timeout" shows the failed text, a space, then "Timeout".
            set { _ExceptionMessage = value; ShowTestResult(); }
        }

        private void ShowTestResult()
        {
            // When the test passed, any leftover ExceptionMessage is ignored.
            TestResult.Text = _TestingStatus ? _ResourceProvider.GetString("SaveReportTestPassed")
                : _ResourceProvider.GetString("SaveReportTestFailed") + " " + _ExceptionMessage;
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // "OnApply" is not a property of this class but the signal name the owner listens for.
            // With no subscriber, PropertyChanged is null and Apply does nothing.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("OnApply"));
        }
    }
}
