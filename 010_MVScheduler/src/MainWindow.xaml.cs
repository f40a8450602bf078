/*
 * Hosts the scheduler's main window: Initialize creates the MainWindowViewModel used as
 * DataContext, applies localized labels, builds the extra system-menu entries and shows a banner
 * while the service connection is down. When the window loads it subscribes to the server
 * callbacks and Global.TaskListModified, appends the MenuItems entries to the native system menu,
 * hooks WndProc to react to them, and may then open a pending add-task dialog. Button handlers
 * open dialogs for adding, editing, deleting and inspecting tasks, for viewing reports and for the
 * global customer and email settings, and keep button states current through
 * EnableDisableControls. CSV export runs CreateHeader and then WriteData against the shared writer
 * field and DELIMETER. MainWindow_Loaded reads MenuItems, which only Initialize creates, so
 * Initialize has to run before the window loads.
 */
#region

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DortaTro;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.UI;
using SOLRELIO.Windows;
using MVScheduler.ViewModels;
using Microsoft.Practices.Composite.UnityExtensions;
using Unity;
using MVSnapOnDB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using SWF = System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Reflection;

#endregion

namespace MVScheduler
{
    /// <summary>
    ///     This class is the main window for the Meter Verification application.  It handles the menus and event
    ///     handling.
    ///     MVSnapOnApplication:Window
    ///     MeterVerificationSchedulerWindow:Scheduler main window
    /// </summary>
    public partial class MainWindow : Window, IServiceStatusWindow
    {
        #region Members
        #region System Menu

        /// <summary>
        /// Win32 GetSystemMenu; with bRevert false it returns a handle to the window's own
        /// modifiable copy of the system menu, which MainWindow_Loaded stores in systemMenu.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetSystemMenu")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Win32 InsertMenu; whether position is read as a zero-based index or as an existing
        /// command identifier depends on the MF_BYPOSITION or MF_BYCOMMAND flag passed with it.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool InsertMenu(IntPtr hmenu, int position, UInt32 flags, UInt32 item_id,
[MarshalAs(UnmanagedType.LPTStr)]string item_text);

        /// <summary>
        /// Win32 EnableMenuItem, used by WndProc to switch the custom system-menu entries back on
        /// each time the menu opens.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "EnableMenuItem")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// Standard Win32 message and menu-flag values: WM_SYSCOMMAND arrives when a system-menu
        /// command is chosen, and WM_INITMENUPOPUP arrives just before a popup menu is shown, with
        /// the menu handle in wParam.
        /// </summary>
        private const uint WM_SYSCOMMAND = 0x112;
        private const uint WM_INITMENUPOPUP = 0x117;
        private const uint MF_SEPARATOR = 0x800;
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_BYPOSITION = 0x00000400;
        private const uint MF_STRING = 0x0;
        private const uint MF_ENABLED = 0;
        private const uint MF_DISABLED = 0x00000002;
        /// <summary>
        /// Handle captured in MainWindow_Loaded; WndProc compares the WM_INITMENUPOPUP wParam
        /// against it so that only the system menu, and not other popups, has its custom items
        /// re-enabled.
        /// </summary>
        private IntPtr systemMenu;
        /// <summary>
        /// Extra entries for the native system menu; each entry's Id serves as its Win32 command
        /// identifier when inserted, and WndProc matches that same Id against WM_SYSCOMMAND's
        /// wParam.
        /// </summary>
        public FreezableCollection<SystemMenuItem> MenuItems
        {
            get { return (FreezableCollection<SystemMenuItem>)GetValue(MenuItemsProperty); }
            set { SetValue(MenuItemsProperty, value); }
        }

        /// <summary>
        /// The change callback OnMenuItemsChanged runs whenever a new collection is assigned, as
        /// Initialize does.
        /// </summary>
        public static readonly DependencyProperty MenuItemsProperty =
            DependencyProperty.Register("MenuItems", typeof(FreezableCollection<SystemMenuItem>), typeof(MainWindow), new PropertyMetadata(
            OnMenuItemsChanged));

        /// <summary>
        /// Handles the event of MenuItems DependenceProperty change
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnMenuItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the sender is a MainWindow and the new value is non-null; a null
            // assignment leaves the property as set.
            var browser = d as MainWindow;
            if (browser != null)
            {
                if (e.NewValue != null)
                {
                    browser.MenuItems = e.NewValue as FreezableCollection<SystemMenuItem>;
                }
            }
        }

        /// <summary>
        /// MVSCheduler Closing Dialog Window Procedure
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
            ref bool handled)
        {
            // Every exception raised while handling a message is caught here, so the hook always
            // ends by returning IntPtr.Zero.
            try
            {
                switch ((uint)msg)
                {

                    case WM_SYSCOMMAND:
                        SystemMenuItem topMenuItem;
                        // Looks up the custom entry whose Id equals the command in wParam;
                        // built-in commands such as move or close find no match and fall through
                        // with handled left false.
                        topMenuItem = MenuItems.Where(mi => mi.Id == wParam.ToInt32()).FirstOrDefault();
                        if (topMenuItem != null)
                        {
                            // The About dialog is chosen by comparing Header with the literal
                            // given in Initialize, so both strings must stay identical or the
                            // entry stops opening the dialog.
                            if (topMenuItem.Header == "About Meter Verification Scheduler v3.0")
                            {
                                bool? result = false;
                                AboutMeterVerification Aboutmodel = new AboutMeterVerification();
                                // The owner comes from
                                // MeterVerificationSchedulerWindowOwner.WindowOwner, which the
                                // IDPIContainer constructor sets to this window.
                                Aboutmodel.Owner = MeterVerificationSchedulerWindowOwner.WindowOwner;
                                result = Aboutmodel.ShowDialog();


                            }
                            // Any matched custom entry is marked handled, even one that is not the
                            // About entry, so Windows does no default processing for it.
                            handled = true;
                        }

                        break;

                    case WM_INITMENUPOPUP:
                        // Only the popup whose handle is the stored system menu is treated; other
                        // menus opening in this window pass through untouched.
                        if (systemMenu == wParam)
                        {
                            foreach (SystemMenuItem mi in MenuItems)
                            {
                                // Each custom entry is re-enabled by command Id every time the
                                // system menu opens; the return value is not checked.
                                bool result = EnableMenuItem(systemMenu, (uint)mi.Id, MF_ENABLED);
                            }

                            handled = true;
                        }

                        break;
                }
            }
            catch (Exception evt)
            {
            }

            // When handled is false WPF passes the message on to default processing, so this
            // return value matters only for the messages marked handled above.
            return IntPtr.Zero;
        }
        #endregion
        /// <summary>
        ///     This is the class that we use to view and modify the data that is displayed and edited in the main window.
        /// </summary>
        private MainWindowViewModel _MainWindowViewModel;

        private bool IsWindowClosed;

        /// <summary>
        /// The title is read once, when the window object is created, and reused by every message
        /// box in the handlers below.
        /// </summary>
        private string _MSGBoxTitle = Global.GetString("MVSchedulerTitle");

        /// <summary>
        /// Column keys for the CSV header, in order; CreateHeader looks each up with
        /// Global.GetString, and WriteData appends its twelve values per report in this same order,
        /// so adding or moving a key means changing WriteData to match.
        /// </summary>
        private string[] header = new string[] { "RunNumber", "FCFStatus", "TimeInitiated", "LPONormalizedData", "RPONormalizedData", "AbortCode", "StateAtAbort", "StiffnessOutOfLimitsLPO", "StiffnessOutOfLimitsRPO", "TransmitterModel", "SensorSerialNumber", "SensorType" };

        /// <summary>
        /// Shared by CreateHeader and WriteData; it starts empty and BtnExportToCSV_Click sets it
        /// to a tab before every export, so the exported rows are tab-separated although the dialog
        /// offers a .csv name.
        /// </summary>
        private string DELIMETER = string.Empty;

        /// <summary>
        /// Lets UpdateServiceComunicationStatus re-invoke itself on the UI thread through the
        /// Dispatcher.
        /// </summary>
        private delegate void UpdateServiceComunicationStatusDelegate(bool Status);

        /// <summary>
        ///     Section - public
        /// <summary>
        public IDPIContainer _DPIContainer { get; set; }

        public SOLRELIO.Common.ControlDefinition Definition { get; set; }

        public SOLRELIO.UI.IWidgetController Controller { get; set; }

        /// <summary>
        ///     Default Public method.
        ///     This is default public constructor to handle xaml Window events.
        ///
        ///     Section - public
        /// <summary>
        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
        }

        /// <summary>
        /// Added for Scheduler close to AMSCom and To Launch Scheduler Edit Task from MSGBox 
        /// </summary>
        public void Initialize()
        {
            // The system-menu entries must exist before MainWindow_Loaded runs, because that
            // handler inserts them into the native menu and reads MenuItems.Count.
            MenuItems = new FreezableCollection<SystemMenuItem>();
            SystemMenuItem about = new SystemMenuItem() { Header = "About Meter Verification Scheduler v3.0" };
            MenuItems.Add(about);

            // The view model is created before anything below that reads it; EnableDisableControls
            // and OnTasksListModifed both dereference _MainWindowViewModel.
            _MainWindowViewModel = new MainWindowViewModel();
            this.DataContext = _MainWindowViewModel;
            Global.SetAMSUserName(AMSComLaunch.AMSUserName);
            ChkEnableSheduler.IsChecked = Global.GetSchedulerState();
            // Visibility is the inverse of the stored state: Collapsed when scheduling is enabled,
            // Visible when it is not; the Checked and Unchecked handlers keep the same mapping.
            _MainWindowViewModel.EnableScheduler = Global.GetSchedulerState() ? Visibility.Collapsed : Visibility.Visible;
            this.ApplyLabels();
            Uri uri = new System.Uri("pack://application:,,,/MVScheduler;component\\Images\\GalravioMvScheduler.ico",
            UriKind.Absolute);
            // The icon is loaded from a pack URI that names a resource compiled into the
            // MVScheduler assembly; the IDPIContainer constructor loads the same URI.
            Icon = new BitmapImage(uri);
            // Buttons start enabled or disabled according to the current and history list counts
            // of the new view model.
            EnableDisableControls();
            // Binding ApplicationCommands.Help sends its default F1 gesture to HelpExecuted, and
            // CanHelpExecute keeps it available at all times.
            CommandBinding helpBinding =
                new CommandBinding(ApplicationCommands.Help);
            helpBinding.CanExecute += CanHelpExecute;
            helpBinding.Executed += HelpExecuted;
            this.CommandBindings.Add(helpBinding);
            // Writes a launch entry to the audit trail with the user name; the same pair of GUID
            // strings is passed on exit in CloseBtn_Click.
            AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D",
              Global.ResourceProvider.GetString("MVSchedulerLaunched"), AMSComLaunch.AMSUserName);
            // The lost-service banner is hidden when the WCF connection reports connected and
            // shown otherwise; UpdateServiceComunicationStatus applies the same rule later.
            if (Global.WCFConnection.GetServerConnectionStatus())
                SchedulerServicetxt.Visibility = Visibility.Collapsed;
            else
                SchedulerServicetxt.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Can be called from any thread; on a non-UI thread it re-invokes itself through
        /// Dispatcher.Invoke, which blocks the caller until the UI thread has applied the change.
        /// True hides the banner and false shows it.
        /// </summary>
        public void UpdateServiceComunicationStatus(bool Status)
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (Status)
                    SchedulerServicetxt.Visibility = Visibility.Collapsed;
                else
                    SchedulerServicetxt.Visibility = Visibility.Visible;
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new UpdateServiceComunicationStatusDelegate(UpdateServiceComunicationStatus), Status);
            }
        }

        /// <summary>
        /// Server push of a fresh task list: the list replaces Global.TaskDefinitionList, then
        /// OnTasksListModifed rebuilds the bound list on the UI thread and updates the buttons.
        /// Exceptions are caught and dropped.
        /// </summary>
        private void ServerCallback_MVCurrentHistoryRefresh(SnapOnTaskDefinitionList TaskList)
        {
            try
            {
                Global.TaskDefinitionList = TaskList;
                OnTasksListModifed();
            }
            catch (Exception evt)
            {
            }
        }

        /// <summary>
        /// Sets every visible caption from a resource key through Global.GetString, so changing a
        /// caption means changing the resource, not this method.
        /// </summary>
        void ApplyLabels()
        {
            MVMainWindow.Title = Global.GetString("MVMainWindowTitle");
            GrpSheduleProperties.Header = Global.GetString("ScheduleProperties");
            ChkEnableSheduler.Content = Global.GetString("chkEnableScheduler");//Enable Scheduler
            btnSaveReport.Content = Global.GetString("SaveReportOptional");//Save Report(Optional)
            BtnCustomInfo.Content = Global.GetString("CustomerInfo");
            BtnEmailNotification.Content = Global.GetString("EmailNotification");
            tbRunScheduledTask.Text = Global.GetString("EnableScheduler");
            #region Current and History Tab headers
            // The three tabs, Current, History and Scheduler History, sit at indices 0, 1 and 2,
            // which BtnProperties_Click, TabCurrentHistory_SelectionChanged and
            // BtnGenrateReports_Click rely on.
            TbItemCurrent.Header = Global.GetString("Current");
            AMSTag.Header = Global.GetString("AMSTag");
            Group.Header = Global.GetString("Group");
            TaskType.Header = Global.GetString("TaskType");
            Status.Header = Global.GetString("Status");
            Frequency.Header = Global.GetString("Frequency");
            NextTime.Header = Global.GetString("NextTime");

            TbItemHistory.Header = Global.GetString("History");
            HistoryAMSTag.Header = Global.GetString("AMSTag");
            HistoryGroup.Header = Global.GetString("Group");
            HistoryTaskType.Header = Global.GetString("TaskType");
            HistoryStatus.Header = Global.GetString("Status");
            HistoryTimeStamp.Header = Global.GetString("HistoryTimeStamp");
            TbItemSchedulerHistory.Header = Global.GetString("SchedulerHistory");
            SHAMSTag.Header = Global.GetString("AMSTag");
            SHGroup.Header = Global.GetString("Group");
            SHTaskType.Header = Global.GetString("TaskType");
            SHRunResult.Header = Global.GetString("RunResult");
            SHRunTime.Header = Global.GetString("RunTime");
            #endregion
            BtnAddTask.Content = Global.GetString("AddTask");
            BtnEditTask.Content = Global.GetString("EditTask");
            BtnDeleteTask.Content = Global.GetString("DeleteTask");
            BtnExportToCSV.Content = Global.GetString("export_data_to_CSV_file");
            BtnProperties.Content = Global.GetString("Properties");
            BtnCurrentProperties.Content = Global.GetString("Properties");
            BtnGenrateReports.Content = Global.GetString("GenrateReports");
            BtnClose.Content = Global.GetString("Close");
            BtnHelp.Content = Global.GetString("Help");
            SchedulerServicetxt.Text= Global.GetString("SchedulerServiceLost");
        }
        /// <summary>
        /// Container-aware constructor: it makes this window the owner used by dialogs elsewhere,
        /// stores it in Global._MainWindow and registers it in the container under the name
        /// "SchedulerMainWindow".
        /// </summary>
        public MainWindow(IDPIContainer unityContainer)
        {
            InitializeComponent();
            // Topmost stays on only until MainWindow_Loaded clears it.
            this.Topmost = true;
            MeterVerificationSchedulerWindowOwner.WindowOwner = this;
            this._DPIContainer = unityContainer;
            // Other code can resolve this same instance from the container by that registration
            // name.
            unityContainer.RegisterInstanceWithLifetimeManager<MainWindow>("SchedulerMainWindow", this);
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            Uri uri = new System.Uri("pack://application:,,,/MVScheduler;component\\Images\\GalravioMvScheduler.ico",
               UriKind.Absolute);
            Icon = new BitmapImage(uri);
            Global._MainWindow = this;
            if (Global.WCFConnection.GetServerConnectionStatus())
                SchedulerServicetxt.Visibility = Visibility.Collapsed;
            else
                SchedulerServicetxt.Visibility = Visibility.Visible;
        }

        /// <summary>
        ///     Section - private
        ///     Method to handle load event for MVSchedulerWindow.
        ///     After the main window is done loading, this adds the event to handle the
        ///     Meter Verification status update event.
        /// <summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
             // Subscribes to the server's status and list-refresh callbacks and to
             // Global.TaskListModified; this happens in Loaded and not in a constructor, so no
             // update reaches the window before it has loaded.
             Global.WCFConnection.ServerCallback.MVStatusUpdated += new MVStatusUpdateEventHandler(OnMVStatusUpdate);
            Global.WCFConnection.ServerCallback.MVCurrentHistoryRefresh += new MVCurrentHistoryRefreshEventHandler(ServerCallback_MVCurrentHistoryRefresh);
            Global.TaskListModified += new TaskListModifiedEventHandler(OnTasksListModifed);
            Topmost = false;

                // The native window handle exists by the time Loaded fires, which the system-menu
                // calls below need.
                WindowInteropHelper wih = new WindowInteropHelper(this);
                systemMenu = GetSystemMenu(wih.Handle, false);
                // A separator is appended at the end (position -1 with MF_BYPOSITION) only when
                // there is at least one custom entry to follow it.
                if (MenuItems.Count > 0)
                {
                    InsertMenu(systemMenu, -1, MF_SEPARATOR | MF_BYPOSITION, 0, string.Empty);
                }

                foreach (SystemMenuItem mi in MenuItems)
                {
                    // Each entry is inserted with its Id as the new command identifier, the value
                    // WndProc later receives in wParam for WM_SYSCOMMAND.
                    InsertMenu(systemMenu, mi.Id, MF_STRING | MF_BYCOMMAND, (uint)mi.Id, mi.Header);
                }

                // Adding the hook on this window's HwndSource is what routes its native messages
                // through WndProc.
                HwndSource mainWindowSrc = HwndSource.FromHwnd(wih.Handle);
                mainWindowSrc.AddHook(WndProc);
                // Runs last, so a launch-time add-task dialog appears only after the menu and hook
                // are in place.
                ShowLaunchedAddTask();
               
            

        }

        /// <summary>
        /// Opens the add-task dialog of a launch request; called when the window loads and when a
        /// later request reaches the open scheduler.
        /// </summary>
        public void ShowLaunchedAddTask()
        {
                // The flag is cleared only after the modal dialog closes, so one launch request
                // opens the dialog once, and a later call does nothing until the flag is set
                // again.
                if (AMSComLaunch.LaunchAddTask == true)
                {
                    // EditTask is built from the launch data in AMSComLaunch.AmsData with true as
                    // its second argument, and its owner is the window set by the IDPIContainer
                    // constructor.
                    EditTask editModel = new EditTask(AMSComLaunch.AmsData, true);
                    editModel.Owner = MVScheduler.MeterVerificationSchedulerWindowOwner.WindowOwner;
                    editModel.ShowDialog();
                    AMSComLaunch.LaunchAddTask = false;
                }
        }
        #endregion
        #region Events 
        /// <summary>
        ///     Section - private
        ///     <para>Method to handle closing event of MVScheduler window.</para>
        /// </summary>
        /// <param name="sender">Object that is calling the function</param>
        /// <param name="e">Cancel event class containing the cancelled param</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {

            // Closing always asks for confirmation; No or closing the message box cancels the
            // close, while Yes ends the whole application through Application.Current.Shutdown
            // instead of closing just this window.
            var msgBoxResult = DPIMessageBox.Show(Global.GetString("MVSchedulerCloseWarning"), Global.GetString("MVSchedulerTitle"),
                                                  DPIMessageBoxButtons.YesNo, MessageBoxImage.Question);
            //if the result is no - cancel the close and return
            if (msgBoxResult == DPIMessageBoxResults.No || msgBoxResult == DPIMessageBoxResults.Close)
            {
                e.Cancel = true;
                return;
            }

            IsWindowClosed = true;
            //close the application

            Application.Current.Shutdown();
        }
        #endregion
        #region Private Methods
        /// <summary>
        ///     GetAppPath
        ///     <para>Returns the Root folder path  where program is located.</para>
        /// </summary>
        /// <returns>The current absolute path as a string</returns>
        public string GetAppPath()
        {
            string fullCurrentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            //make change to the current path being read
            if (fullCurrentPath.Contains("file:\\"))
            {
                fullCurrentPath = fullCurrentPath.Replace("file:\\", "");
            }
            return fullCurrentPath;
        }

        /// <summary>
        /// The wait cursor stays on for the whole time the modal AddTask dialog is open; finally
        /// restores the arrow even when the dialog throws.
        /// </summary>
        private void BtnAddTask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                AddTask addTaskModel = new AddTask();
                addTaskModel.Owner = this;
                addTaskModel.ShowDialog();



            }
            catch (Exception ex)
            {
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        private void BtnEditTask_Click(object sender, RoutedEventArgs e)
        {
            CurrentTask TaskItem;
            // SelectedItem is the first selected row, so with several rows selected only that one
            // is edited; no selection only shows a message.
            TaskItem = (CurrentTask)lstCurrentSchedulerDevices.SelectedItem;
            if (TaskItem == null)
            {
                DPIMessageBox.Show(Global.GetString("SelectTask"), _MSGBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return;
            }

            // Both the task definition and the row's group definition go to the dialog, so a task
            // that belongs to a group is edited in its group's context.
            EditTask editModel = new EditTask(TaskItem.MVTaskDefinition, TaskItem.MVGroupDefinition);
            editModel.Owner = this;
            editModel.ShowDialog();
        }

       

        /// <summary>
        ///     Section - private
        ///              Handle the event of the list being modified.
        ///     This is used to handle the event when a task is removed.  Typically,
        ///     this occurs when the last report has finished and the scheduled task
        ///     that requested it has completed.
        ///     Also handles when a report is added.
        /// <summary>
        private delegate void UpdateCurrentTasksListDelegate();
        /// <summary>
        /// Runs on whatever thread raised Global.TaskListModified or the server callback; off the
        /// UI thread it re-enters synchronously through Dispatcher.Invoke, then rebuilds the
        /// current list and updates button states in that order, because EnableDisableControls
        /// reads the rebuilt counts.
        /// </summary>
        private void OnTasksListModifed()
        {
            if (this.Dispatcher.CheckAccess())
            {
                _MainWindowViewModel.UpdateCurrentTasksList();
                EnableDisableControls();
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new UpdateCurrentTasksListDelegate(OnTasksListModifed));
            }
        }

        /// <summary>
        ///     Section - private
        ///              Handles an event which signifies that the last report has finished finally (not just one iteration in
        ///     the report - meaning there could be multiple
        ///     reports per device).  The event tells us the AMS tag of the last report that had finished along
        ///     with the next retry time.  We just need to do a refresh of the status in this case.
        /// <summary>
        private void OnTaskRemoved(object sender, string amsTag)
        {
            // Removes the row for the given tag through the view model without touching the stored
            // task definitions.
            _MainWindowViewModel.RemoveTask(amsTag);
        }

        /// <summary>
        ///     Section - private
        ///              Method to handle delete button click.
        ///              Removes the task from the task list
        /// <summary>
        private void BtnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            // Requires at least one selected row and a Yes answer; No or closing the box leaves
            // every task unchanged.
            try
            {
                if (lstCurrentSchedulerDevices.SelectedItems.Count < 1)
                {
                    DPIMessageBox.Show(Global.GetString("SelectTask"), _MSGBoxTitle, DPIMessageBoxButtons.OK,
                                       MessageBoxImage.Information);
                    return;
                }

            DPIMessageBoxResults msgBoxResult = DPIMessageBox.Show(Global.GetString("RemoveSelTask"), _MSGBoxTitle,
                                                                   DPIMessageBoxButtons.YesNo, MessageBoxImage.Question);
                //if the result is no - cancel  return
            if (msgBoxResult == DPIMessageBoxResults.No || msgBoxResult == DPIMessageBoxResults.Close)
            {
                return;
            }
                List<CurrentTask> removeList = new List<CurrentTask>();
                // The selection is copied first, so the removal loop does not walk SelectedItems
                // while the removals below may cause the bound list to be refreshed.
                foreach (CurrentTask currentTask in lstCurrentSchedulerDevices.SelectedItems)
                {
                    removeList.Add(currentTask);
                }
                foreach (CurrentTask TaskItem in removeList)
                {
                    // A row with an empty Group is a standalone task and is removed outright; a
                    // grouped row only drops its device from the group's DeviceList, and the group
                    // is saved again, so the group itself survives even when its last listed row
                    // is deleted.
                    if (TaskItem.Group == "")
                    {
                        Global.RemoveTask(TaskItem.MVTaskDefinition);
                    }
                    else
                    {
                        // The group object held by the row is changed in place, so two selected
                        // rows from one group both edit the same DeviceList and UpdateOrCreateTask
                        // runs once per row.
                        MeterVerificationGroupTaskDefinition group = TaskItem.MVGroupDefinition;
                        group.DeviceList.Remove(TaskItem.MVTaskDefinition);
                        Global.UpdateOrCreateTask(group);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="MVTaskDef"></param>
        /// <param name="status"></param>
        /// <param name="progress"></param>
        public void OnMVStatusUpdate(MeterVerificationTaskDefinition MVTaskDef, string status, int progress)
        {
            //don't really need the task type here - we could set something
            //like a public trigger->taskname -> own taskname - then have
            //a parameter on the event that signifies what the task type is.

            //In any event, the Meter Verification code just sets the status in the task definition, so we
            //just need to find the corresponding task in the task list and update the status.
            foreach (CurrentTask TaskItem in _MainWindowViewModel.CurrentTasksList)
            {
                // Rows are matched by comparing their AMSTag with the definition's Name, and every
                // matching row in the current list is updated, not just the first.
                if (TaskItem.AMSTag == MVTaskDef.Name)
                {
                    //update the next time for this task...
                    if (MVTaskDef.Trigger != null)
                    {
                            // The next run time uses a long weekday-and-month format with a
                            // 24-hour clock, the same format used in
                            // ShowCurrentTaskDeviceProperties.
                            TaskItem.NextTime = MVTaskDef.Trigger.TriggerTime.ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);


                        // The row's own definition takes the new trigger, so the Properties dialog
                        // opened later shows the updated time.
                        TaskItem.MVTaskDefinition.Trigger = MVTaskDef.Trigger;
                    }
                    // A progress of -1 means no percentage: "Running" with 40 becomes
                    // "Running(40%).", while "Running" with -1 stays "Running".
                    TaskItem.Status = status;
                    if (progress != -1)
                        TaskItem.Status = TaskItem.Status + "(" + progress + "%).";
                }
            }
        }
        #endregion
        #region Window Button Press Events
        /// <summary>
        ///     Section - private
        ///              Handle the "Properties" button click.  Shows the Properties window for
        ///     the specified AMS tag.
        /// <summary>
        private void BtnProperties_Click(object sender, RoutedEventArgs e)
        {
            // The multi-selection message reads the current-task list whichever tab is shown, and
            // after the message the matching Show method still runs with a single selected item.
            try
            {
                if (lstCurrentSchedulerDevices.SelectedItems.Count > 1)
                {
                    DPIMessageBox.Show(Global.GetString("DevicePropertiesInfo"), _MSGBoxTitle, DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                }
                // Index 0 shows the current task's device, 1 a history record, and any other index
                // a scheduler-history record; every exception from these methods is caught here
                // and dropped.
                if (TabCurrentHistory.SelectedIndex == 0)
                {
                    ShowCurrentTaskDeviceProperties();

                }
                else if (TabCurrentHistory.SelectedIndex == 1)
                {
                    ShowHistoryTaskProperties();
                }
                else
                {
                    ShowSchedulerTaskProperties();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fills the properties dialog from the selected current task's stored definition; without
        /// a selection it shows a message, and with a null definition it returns silently.
        /// </summary>
        private void ShowCurrentTaskDeviceProperties()
        {
            CurrentTask TaskItem;
            TaskItem = (CurrentTask)lstCurrentSchedulerDevices.SelectedItem;
            if (TaskItem == null)
            {
                DPIMessageBox.Show(Global.GetString("SelectTag"), _MSGBoxTitle,
                                   DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return;
            }
            MeterVerificationTaskDefinition taskDef = TaskItem.MVTaskDefinition;
            if (taskDef == null)
            {
                return;
            }

            TaskProperties dialog = new TaskProperties(taskDef);
            dialog.TxtAMSTag.Text = taskDef.AMSDeviceInfo.AMSTag;
            dialog.TxtManufacturer.Text = taskDef.AMSDeviceInfo.Manufacturer;
            dialog.TxtDeviceType.Text = taskDef.AMSDeviceInfo.DevType;
            dialog.TxtDeviceRev.Text = taskDef.AMSDeviceInfo.DevRev;
           
            dialog.TxtOutputBehavior.Text = Global.GetOutputType(taskDef.MVOutputType);
            // FOUNDATION Fieldbus devices show the FF device ID and HART devices the HART device
            // ID; for any other protocol the label and ID box keep the dialog's own defaults.
            if (String.Compare(taskDef.AMSDeviceInfo.Protocol.ToLower(), "ff", true) == 0)
            {
                dialog.LblDeviceID.Text = "FOUNDATION Fieldbus Device ID";
                dialog.TxtHARTDeviceID.Text = taskDef.AMSDeviceInfo.FFDeviceId;
            }
            else if (taskDef.AMSDeviceInfo.Protocol.ToLower() == "hart")
            {
                dialog.LblDeviceID.Text = "HART Device ID";
                dialog.TxtHARTDeviceID.Text = taskDef.AMSDeviceInfo.HartDeviceId;
            }
            // With no test info both the test name and the note show the NotConfigured text; with
            // test info each empty or null field falls back to that text separately.
            if (taskDef.MeterVerificationTestInfo != null)
            {
                dialog.TxtTestName.Text = string.IsNullOrEmpty(taskDef.MeterVerificationTestInfo.TestName)
                                              ? Global.GetString("NotConfigured")
                                              : taskDef.MeterVerificationTestInfo.TestName;
                dialog.TxtNote.Text = string.IsNullOrEmpty(taskDef.MeterVerificationTestInfo.TestNote)
                                              ? Global.GetString("NotConfigured")
                                              : taskDef.MeterVerificationTestInfo.TestNote;
            }
            else
            {
                dialog.TxtTestName.Text = dialog.TxtNote.Text = Global.GetString("NotConfigured");
            }

            // The transmitter-tag row appears only when the parsed device type code is 8192 and
            // DevRev parses below 7; a DevRev that Convert.ToInt16 cannot parse throws, and the
            // catch in BtnProperties_Click ends the call before the dialog appears.
            int deviceTypeCode = Global.ParseAndGetDeviceTypeCode(taskDef.AMSDeviceInfo.AMSId, taskDef.AMSDeviceInfo.Protocol);
            if (deviceTypeCode == 8192 && Convert.ToInt16(taskDef.AMSDeviceInfo.DevRev) < 7)
            {
                dialog.TxtTransmitterTag.Visibility = System.Windows.Visibility.Visible;
                dialog.LblTransmiterTag.Visibility = System.Windows.Visibility.Visible;
                if (!string.IsNullOrEmpty(taskDef.FFDeviceTag))
                    dialog.TxtTransmitterTag.Text = taskDef.FFDeviceTag;
            }
            
            dialog.NxtSchedldTime.Text = Global.GetString("NxtScheduledTest");
            // A grouped task shows its group's trigger time; otherwise the task's own trigger is
            // used.
            if (TaskItem.MVGroupDefinition != null)
            {
                dialog.TxtNextScheduledTime.Text = TaskItem.MVGroupDefinition.Trigger.TriggerTime.ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);
            }
            else
            {
                dialog.TxtNextScheduledTime.Text =taskDef.Trigger.TriggerTime.ToString("dddd, MMMM d, yyyy HH:mm", CultureInfo.CurrentCulture);
                
            }
                      
            dialog.Owner = this;
            
             dialog.ShowDialog();
        }

        /// <summary>
        /// Show Task Properties from History List
        /// </summary>
        private void ShowHistoryTaskProperties()
        {
            // History rows carry no task definition, so the dialog gets null and every field is
            // filled from the stored report looked up by timestamp and tag.
            History TaskItem;
            TaskItem = (History)lstHistorySchedulerDevices.SelectedItem;
            if (TaskItem == null)
            {
                DPIMessageBox.Show(Global.GetString("SelectTagFromHistoryList"), _MSGBoxTitle,
                                   DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return;
            }
            TaskProperties dialog = new TaskProperties(null);
            try
            {
                // TimeStamp is a string parsed by Convert.ToDateTime with the current culture; if
                // the parse or a lookup fails, the catch leaves the remaining fields empty and the
                // dialog is still shown.
                MVReport report = Global.MeterVerificationContext.GetReport(Convert.ToDateTime(TaskItem.TimeStamp), TaskItem.AMSTag);
                MVDeviceInfo deviceInfo = Global.MeterVerificationContext.GetDeviceInfo(report);
                MVTestInfo testInfo = Global.MeterVerificationContext.GetTestInfo(report);
                dialog.TxtAMSTag.Text = report.AMSTag;
                dialog.TxtManufacturer.Text = deviceInfo.Manufacturer;
                dialog.TxtDeviceType.Text = deviceInfo.TransmitterModel;
                dialog.TxtDeviceRev.Text = Convert.ToString(deviceInfo.TransmitterRevision);
                dialog.LblDeviceID.Text = Global.GetString("CP_HART_Device_ID");
                dialog.TxtHARTDeviceID.Text = report.CPHartUniqueID;
                // Here an empty test name or note shows NotConfigured; the scheduler-history
                // version below instead turns null into an empty string.
                dialog.TxtTestName.Text = testInfo.TestName == "" ? Global.GetString("NotConfigured") : testInfo.TestName;
                dialog.TxtNote.Text = testInfo.Note == "" ? Global.GetString("NotConfigured") : testInfo.Note;
                dialog.TxtOutputBehavior.Text = Global.GetOutputType(testInfo.MVDeviceOutput);
                dialog.NxtSchedldTime.Text = Global.GetString("Completed_Time");
                // Convert.ToString gives the default current-culture form of the completion time,
                // not the long format used for scheduled times.
                dialog.TxtNextScheduledTime.Text = Convert.ToString(report.DateTime);
             }
            catch (Exception ex)
            { }
            dialog.Owner = this;
            dialog.ShowDialog();
        }


        /// <summary>
        /// Show Task Properties from Scheduler History List
        /// </summary>
        private void ShowSchedulerTaskProperties()
        {
            SchedulerHistory TaskItem;
            TaskItem = (SchedulerHistory)lstSchedulerHistory.SelectedItem;
            if (TaskItem == null)
            {
                DPIMessageBox.Show(Global.GetString("SelectTagFromScheHistoryList"), _MSGBoxTitle,
                                   DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                return;
            }
            // Same lookup as ShowHistoryTaskProperties, keyed by the row's RunTime string and tag;
            // failures likewise leave the dialog partly filled but still shown.
            TaskProperties dialog = new TaskProperties(null);
            try
            {
                MVReport report = Global.MeterVerificationContext.GetReport(Convert.ToDateTime(TaskItem.RunTime), TaskItem.AMSTag);
                MVDeviceInfo deviceInfo = Global.MeterVerificationContext.GetDeviceInfo(report);
                MVTestInfo testInfo = Global.MeterVerificationContext.GetTestInfo(report);
                dialog.TxtAMSTag.Text = report.AMSTag;
                dialog.TxtManufacturer.Text = deviceInfo.Manufacturer;
                dialog.TxtDeviceType.Text = deviceInfo.TransmitterModel;
                dialog.TxtDeviceRev.Text =  Convert.ToString(deviceInfo.TransmitterRevision);
                dialog.LblDeviceID.Text = Global.GetString("CP_HART_Device_ID");
                dialog.TxtHARTDeviceID.Text = report.CPHartUniqueID;
                dialog.TxtTestName.Text = testInfo.TestName == null ? "" : testInfo.TestName;
                dialog.TxtNote.Text = testInfo.Note == null ? "" : testInfo.Note;
                dialog.TxtOutputBehavior.Text = Global.GetOutputType(testInfo.MVDeviceOutput);
                dialog.NxtSchedldTime.Text = Global.GetString("Completed_Time");
                dialog.TxtNextScheduledTime.Text = Convert.ToString(report.DateTime);
               
              
            
            }
            catch (Exception ex)
            {
            }
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Method to enable and disable the buttons based on number task- active/history/schedule history
        /// </summary>
        private void EnableDisableControls()
        {
            // Only two counts matter: the current-task count enables delete, edit and current
            // properties, and the history count enables export, properties and report generation;
            // the scheduler-history list is not consulted.
            try
            {
                if (_MainWindowViewModel.CurrentTasksList.Count < 1)
                {
                    BtnDeleteTask.IsEnabled = BtnEditTask.IsEnabled = BtnCurrentProperties.IsEnabled = false;
                }
                else
                {
                    BtnDeleteTask.IsEnabled = BtnEditTask.IsEnabled = BtnCurrentProperties.IsEnabled = true;
                }
                if (_MainWindowViewModel.HistoryList.Count < 1)
                {
                    BtnExportToCSV.IsEnabled = BtnProperties.IsEnabled = BtnGenrateReports.IsEnabled = false;
                }
                else
                {
                    BtnExportToCSV.IsEnabled = BtnProperties.IsEnabled = BtnGenrateReports.IsEnabled = true;
                }
            }
            catch (Exception ex)
            { }

        }

        private void TabCurrentHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged bubbles up from the lists inside the tabs, so this check keeps
                // row selections from being treated as tab switches.
                if (e.OriginalSource is TabControl)
                {
                    int selectedTabIndex = TabCurrentHistory.SelectedIndex;
                    if (selectedTabIndex == 0)
                    {
                        // Exactly one of the three view-model visibility flags is Visible for each
                        // tab index.
                        _MainWindowViewModel.IsHistoryTab = Visibility.Collapsed;
                        _MainWindowViewModel.IsCurrentTab = Visibility.Visible;
                        _MainWindowViewModel.IsSchedulerHistoryTab = Visibility.Collapsed;
                    }
                    if (selectedTabIndex == 1)
                    {
                        // The history and scheduler-history lists are reloaded every time their
                        // tab is selected, so they reflect runs completed since the last visit.
                        _MainWindowViewModel.UpdateHistoryWindow();
                        _MainWindowViewModel.IsHistoryTab = Visibility.Visible;
                        _MainWindowViewModel.IsCurrentTab = Visibility.Collapsed;
                        _MainWindowViewModel.IsSchedulerHistoryTab = Visibility.Collapsed;

                    }
                    if (selectedTabIndex == 2)
                    {
                        _MainWindowViewModel.UpdateSchedulerHistoryWindow();
                        _MainWindowViewModel.IsHistoryTab = Visibility.Collapsed;
                        _MainWindowViewModel.IsCurrentTab = Visibility.Collapsed;
                        _MainWindowViewModel.IsSchedulerHistoryTab = Visibility.Visible;
                    }
                    EnableDisableControls();
                }
            }
            catch (Exception ex)
            { }
        }

        private void BtnGenrateReports_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Show Plots report
                int selectedTabIndex = TabCurrentHistory.SelectedIndex;
                try
                {
                    // Only tab 1 (history) and tab 2 (scheduler history) open a report; on the
                    // current tab the button does nothing. Each branch has its own try, and a
                    // return inside the first branch also skips the second.
                    if (selectedTabIndex == 1)
                    {
                        History TaskItem;
                        TaskItem = (History)lstHistorySchedulerDevices.SelectedItem;
                        if (TaskItem == null)
                        {
                            DPIMessageBox.Show(Global.GetString("SelectTagFromHistoryList"), _MSGBoxTitle,
                                               DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                            return;
                        }
                        // The report is identified by tag plus the record's timestamp, parsed with
                        // the current culture.
                        DateTime selectedTabDataBase = Convert.ToDateTime(TaskItem.TimeStamp);
                      
                        MVReportWindow MVReport = new MVReportWindow(TaskItem.AMSTag, selectedTabDataBase);
                        MVReport.Owner = this;
                        MVReport.ResourceProvider = Global.ResourceProvider;
                        MVReport.FDADeviceConfiguration = Global.FDADeviceConfiguration;
                        MVReport.ShowDialog();
                        // The report window is disposed once its modal session ends.
                        MVReport.Dispose();
                        MVReport = null;
                    }
                }
                catch (Exception ex)
                { }
                try
                {
                    if (selectedTabIndex == 2)
                    {
                        SchedulerHistory TaskItem;
                        TaskItem = (SchedulerHistory)lstSchedulerHistory.SelectedItem;
                        if (TaskItem == null)
                        {
                            DPIMessageBox.Show(Global.GetString("SelectTagFromScheHistoryList"), _MSGBoxTitle,
                                               DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                            return;
                        }
                        DateTime selectedTabDataBase = Convert.ToDateTime(TaskItem.RunTime);
                        MVReportWindow MVReport = new MVReportWindow(TaskItem.AMSTag, selectedTabDataBase);
                        MVReport.Owner = this;
                        MVReport.ResourceProvider = Global.ResourceProvider;
                        MVReport.FDADeviceConfiguration = Global.FDADeviceConfiguration;
                        MVReport.ShowDialog();
                    }
                }
                catch (Exception ex)
                { }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// A history row must be selected, but WriteData exports every stored report, not only the
        /// selected one.
        /// </summary>
        private void BtnExportToCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                History TaskItem;
                TaskItem = (History)lstHistorySchedulerDevices.SelectedItem;
                if (TaskItem == null)
                {
                    DPIMessageBox.Show(Global.GetString("SelectTagFromHistoryList"), _MSGBoxTitle,
                                       DPIMessageBoxButtons.OK, MessageBoxImage.Information);
                    return;
                }
                // Set here, before CreateHeader and WriteData read it; without this the cells
                // would be written with no separator.
                DELIMETER = "\t";
                SWF.SaveFileDialog dlg = new SWF.SaveFileDialog();
                dlg.DefaultExt = "Csv";
                dlg.Filter = "Csv file (*.csv)|*.csv";
                dlg.AddExtension = true;
                dlg.RestoreDirectory = true;
                dlg.Title = Global.GetString("SaveAs");
                dlg.FileName = Global.GetString("MVData");
                dlg.InitialDirectory = SWF.Application.StartupPath;
                // The working directory is set back to SnapOnApplication.Path before exporting and
                // again after the dialog, so it is the same wherever the user browsed and whether
                // or not the save was cancelled.
                if (dlg.ShowDialog() == SWF.DialogResult.OK)
                {
                    Directory.SetCurrentDirectory(SnapOnApplication.Path);
                    ExportToCSV(dlg.FileName);
                }

                Directory.SetCurrentDirectory(SnapOnApplication.Path);
                dlg.Dispose();

            }
            catch (Exception ex)
            { }
        }


        /// <summary>
        /// The order matters: CreateHeader opens the shared writer and writes the title and column
        /// rows, WriteData appends one row per report, then the writer is released. Any exception
        /// is logged as an error.
        /// </summary>
        private void ExportToCSV(string path)
        {
            try
            {
               
                CreateHeader(path);
                WriteData();
                writer.Dispose();
                writer.Close();
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error("Error while Exporting Meter Verification data to CSV", ex);
            }
        }

        /// <summary>
        /// Valid only between CreateHeader and the end of ExportToCSV; WriteData assumes
        /// CreateHeader has already opened it.
        /// </summary>
        StreamWriter writer = null;
        /// <summary>
        ///     Method to create header to export
        /// </summary>
        /// <param name="path">path of the file to export to</param>
        private void CreateHeader(string path)
        {
            string headerString = string.Empty;
            // The target is overwritten, not appended to, and written as UTF-16 with a byte-order
            // mark (Encoding.Unicode).
            writer = new StreamWriter(path, false, Encoding.Unicode);
            
            // The first line is the quoted report title on its own, ahead of the column header
            // row.
            writer.WriteLine( '"' + Global.GetString("MVGraphTitle") + '"');
            Dictionary<string,string> StringTable = new Dictionary<string,string>();
            foreach (string _name in header)
            {
                // Each key maps to its localized caption; a key listed twice would simply
                // overwrite its earlier entry.
                StringTable[_name] = Global.GetString(_name);
            }
            headerString = string.Empty;
            if (StringTable != null)
            {
                for (int i = 0; i < header.Length; i++)
                {
                    string item = header[i];
                   
                    // A key whose caption is missing or empty falls back to the key itself, so
                    // "AbortCode" with no caption is written as "\"AbortCode\"" plus a tab; every
                    // cell, the last included, ends with the delimiter.
                    if (StringTable != null && StringTable.ContainsKey(item) && !string.IsNullOrEmpty(StringTable[item]))
                    {
                        headerString += '"' + StringTable[item] + '"' + DELIMETER;
                    }
                    else
                    {
                        headerString += '"' + item + '"' + DELIMETER;
                    }
                  
                }
                writer.WriteLine(headerString);
            }
        }
        /// <summary>
        ///    Method ti write MeterVerification report data
        /// </summary>
        private void WriteData()
        {
            // Returns without writing rows when the report list is null, leaving only the title
            // and header lines.
            List<MVReport> reportList = Global.MeterVerificationContext.GetAllMVReports();
            if (reportList == null)
                return;
            // Each list holds one named data item across all reports; they are fetched once and
            // searched per report by ReportID below.
            var runNumberDataItems = Global.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_Status");
            var timeInitiatedModelDataItem = Global.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_TimeInitiated");
            var lpoNormalizedDataModelDataItems = Global.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_LPONormalizedData");
            var rpoNormalizedDataModelDataItems = Global.MeterVerificationContext.GetMVDataListForName("FCFVDatalog_RPONormalizedData");
            var abortCodeDataItems = Global.MeterVerificationContext.GetMVDataListForName("AbortCode");
            var abortStatusModelDataItems = Global.MeterVerificationContext.GetMVDataListForName("AbortStatus");
            var stiffnessOutOfLimitsLPOModelDataItems = Global.MeterVerificationContext.GetMVDataListForName("StiffnessOutOfLimitsLPO");
            var stiffnessOutOfLimitsRPOItemModelDataItems = Global.MeterVerificationContext.GetMVDataListForName("StiffnessOutOfLimitsRPO");
            var deviceInfoDataList =  Global.MeterVerificationContext.GetMVDeviceInfoList();
            try
            {
                // Rows are written newest first.
                foreach (MVReport report in reportList.OrderByDescending(x => x.DateTime))
                {

                    MVDeviceInfo mvDeviceInfo = null;
                    MVData dataObject = null;
                    if (deviceInfoDataList != null && deviceInfoDataList.Count > 0)
                    {
                        // FirstOrDefault picks the first device-info record with this report's ID;
                        // without one, the model and sensor-model cells are left empty.
                        mvDeviceInfo = deviceInfoDataList.Where(I => I.ReportID == report.ID).FirstOrDefault();
                    }
                    string lstrModelName = mvDeviceInfo == null ? string.Empty : mvDeviceInfo.TransmitterModel;
                    string lstrSensorModel = mvDeviceInfo == null ? string.Empty : mvDeviceInfo.SensorModel;
                    SOLRELIO.Common.StatusCode statusCode = StatusCode.Good;
                    // The first cell is the report's run number; each following cell is quoted and
                    // followed by DELIMETER.
                    string stringRow = '"' + (report.RunNumber.ToString()) + '"' + DELIMETER;
                    string tempStr;
                    if (runNumberDataItems != null && runNumberDataItems.Count > 0)
                    {
                        dataObject = runNumberDataItems.Where(I => I.ReportID == report.ID).FirstOrDefault();
                        tempStr = GetDataItemValue(report, dataObject, out statusCode);
                    }
                    else
                    {
                         tempStr = string.Empty;
                    }
                    // A missing or empty value is replaced by the resource text for key "0"; the
                    // same substitution is applied to every data-item column below.
                    stringRow += '"' + (string.IsNullOrEmpty(tempStr) ? Global.GetString("0") : tempStr) + '"' + DELIMETER;
                    try
                    {
                        // If the cast throws, the cell gets the same key-"0" placeholder instead
                        // of a time.
                        DateTime TimeInitiated = (DateTime)report.DateTime;
                        string d = TimeInitiated.ToString("d", CultureInfo.CurrentCulture);
                        // The date uses the culture's short date pattern and the time a 12-hour
                        // clock with designator, so 14:05:09 is written as "02:05:09 PM" under
                        // en-US.
                        string t = TimeInitiated.ToString("hh:mm:ss tt");
                        string date_Time = d + " " + t;
                        stringRow += '"' + date_Time + '"' + DELIMETER;
                    }
                    catch (Exception ex)
                    {
                        stringRow += '"' + Global.GetString("0") + '"' + DELIMETER;
                    }
                    if (lpoNormalizedDataModelDataItems != null && lpoNormalizedDataModelDataItems.Count > 0)
                    {
                        dataObject = lpoNormalizedDataModelDataItems.Where(I => I.ReportID == report.ID).FirstOrDefault();
                        tempStr = GetDataItemValue(report, dataObject, out statusCode);
                    }
                    else
                    {
                        tempStr = string.Empty;
                    }
                    stringRow += '"' + (string.IsNullOrEmpty(tempStr) ? Global.GetString("0") : tempStr) + '"' + DELIMETER;
                    if (rpoNormalizedDataModelDataItems != null && rpoNormalizedDataModelDataItems.Count > 0)
                    {
                        dataObject = rpoNormalizedDataModelDataItems.Where(I => I.ReportID == report.ID).FirstOrDefault();
                        tempStr = GetDataItemValue(report, dataObject, out statusCode);
                    }
                    else
                    {
                       tempStr = string.Empty;
                    }
                    stringRow += '"' + (string.IsNullOrEmpty(tempStr) ? Global.GetString("0") : tempStr) + '"' + DELIMETER;
                    if (abortCodeDataItems != null && abortCodeDataItems.Count > 0)
                    {
                        dataObject = abortCodeDataItems.Where(I => I.ReportID == report.ID).FirstOrDefault();
                        tempStr = GetDataItemValue(report, dataObject, out statusCode);
                    }
                    else
                    {
                        tempStr = string.Empty;
                    }
                    stringRow += '"' + (string.IsNullOrEmpty(tempStr) ? Global.GetString("0") : tempStr) + '"' + DELIMETER;

                    if (abortStatusModelDataItems != null && abortStatusModelDataItems.Count > 0)
                    {
                        dataObject = abortStatusModelDataItems.Where(I => I.ReportID == report.ID).FirstOrDefault();
                        tempStr = GetDataItemValue(report, dataObject, out statusCode);
                    }
                    else
                    {
                        tempStr = string.Empty;
                    }
                    stringRow += '"' + (string.IsNullOrEmpty(tempStr) ? Global.GetString("0") : tempStr) + '"' + DELIMETER;
                    if (stiffnessOutOfLimitsLPOModelDataItems != null && stiffnessOutOfLimitsLPOModelDataItems.Count > 0)
                    {
                        dataObject = stiffnessOutOfLimitsLPOModelDataItems.Where(I => I.ReportID == report.ID).FirstOrDefault();
                        tempStr = GetDataItemValue(report, dataObject, out statusCode);
                    }
                    else
                    {
                        tempStr = string.Empty;
                    }
                    stringRow += '"' + (string.IsNullOrEmpty(tempStr) ? Global.GetString("0") : tempStr) + '"' + DELIMETER;
                    if (stiffnessOutOfLimitsRPOItemModelDataItems != null && stiffnessOutOfLimitsRPOItemModelDataItems.Count > 0)
                    {
                        dataObject = stiffnessOutOfLimitsRPOItemModelDataItems.Where(I => I.ReportID == report.ID).FirstOrDefault();
                        tempStr = GetDataItemValue(report, dataObject, out statusCode);
                    }
                    else
                    {
                        tempStr = string.Empty;
                    }
                    stringRow += '"' + (string.IsNullOrEmpty(tempStr) ? Global.GetString("0") : tempStr) + '"' + DELIMETER;
                    // The last three cells are transmitter model, the report's sensor serial
                    // number and sensor model, in the order of the final three header keys.
                    stringRow += '"' + lstrModelName.ToString() + '"' + DELIMETER;
                    stringRow += '"' + report.SensorSerialNumber + '"' + DELIMETER;
                    stringRow += '"' + lstrSensorModel + '"' + DELIMETER;
                    writer.WriteLine(stringRow);
                }
            }
            catch (Exception ex)
            {

                SOLRELIO.Log.Debug("Export Data to CSV failed -" + ex.Message);
            }
           
        }


           /// <summary>
        /// Method to get data item value
        /// </summary>
        /// <param name="report">MVReport object</param>
        /// <param name="data">MVData object</param>
        /// <param name="statusCode">status code of the value</param>
        /// <returns>return data item value as string</returns>
        public string GetDataItemValue(MVReport report, MVData data, out StatusCode statusCode)
        {
            // statusCode is always set to Good. A null item gives an empty string; with a variable
            // definition the stored text is converted to its native type and turned back into a
            // string, and without one the raw stored value is returned.
            statusCode = StatusCode.Good;
            if (data != null )
            {
                // The definition is looked up by the item's Name, the same name used to fetch the
                // item lists in WriteData.
                VariableDefinition variableDefinition = Global.GetVariableDefinition(data.Name);
                if (variableDefinition != null)
                {
                    object variableValue;
                    MVSnapOnDB.LanguageNeutralConvertor.ConvertValueToNativeType(variableDefinition.DataType, data.Value, out variableValue);
                    return variableValue.ToString();
                }
                return data.Value;
            }
            else
            {
                return string.Empty;
            }
        }
        private void BtnCustomInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                
                CustomInformation CustomerInfo=null;
                // A throwaway task definition carries the customer info into and out of the
                // dialog; it starts with the saved global info when one exists.
                MeterVerificationTaskDefinition temp = new MeterVerificationTaskDefinition();
                GlobalSettingsDefinition globalSettings = Global.GetGlobalSettings();
                if (globalSettings != null && globalSettings.MeterVerificationCustomerInfo != null)
                {
                    temp.MeterVerificationCustomerInfo = globalSettings.MeterVerificationCustomerInfo;
                }
                CustomerInfo = new CustomInformation(ref temp);
                CustomerInfo.Owner = this;

                CustomerInfo.ShowDialog();
                // The settings are saved whenever the carrier holds customer info after the dialog
                // closes, whatever button closed it; with no saved settings yet, a new
                // GlobalSettingsDefinition is created to hold it.
                if (temp.MeterVerificationCustomerInfo != null)
                {
                    if (globalSettings == null)
                    {
                        globalSettings = new GlobalSettingsDefinition();
                    }
                     globalSettings.MeterVerificationCustomerInfo = temp.MeterVerificationCustomerInfo;
                     Global.UpdateGlobalSettings(globalSettings);
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// To Show EmailNotification Dialog from MVSchedulerWindow
        /// BtnEmailNotification_Click - MeterVerificationSchedulerWindow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnEmailNotification_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EmailNotification EmailNotificationWindow = null;
                // Same carrier pattern as BtnCustomInfo_Click, here for the email account info.
                MeterVerificationTaskDefinition temp = new MeterVerificationTaskDefinition();
                GlobalSettingsDefinition globalSettings = Global.GetGlobalSettings();
                if (globalSettings != null && globalSettings.MeterVerificationEmailAccountInfo != null)
                {
                    temp.MeterVerificationEmailAccountInfo = globalSettings.MeterVerificationEmailAccountInfo;
                }
                EmailNotificationWindow = new EmailNotification(ref temp);
                EmailNotificationWindow.Owner = this;
                EmailNotificationWindow.ShowDialog();
                // The email info is saved when the carrier holds it after the dialog closes,
                // creating a settings object if none was loaded.
                if (temp.MeterVerificationEmailAccountInfo != null)
                {
                    if (globalSettings == null)
                    {
                        globalSettings = new GlobalSettingsDefinition();
                    }
                    globalSettings.MeterVerificationEmailAccountInfo = temp.MeterVerificationEmailAccountInfo;
                    Global.UpdateGlobalSettings(globalSettings);
                }


            }
            catch (Exception ex)
            { }
        }

        private void ChkEnableSheduler_Checked(object sender, RoutedEventArgs e)
        {
            // Checking hides the element bound to EnableScheduler and tells the service scheduling
            // is on; unchecking below reverses both.
            _MainWindowViewModel.EnableScheduler = Visibility.Collapsed;
            Global.NotifySchedulerStateToService(true);
        }

        private void ChkEnableSheduler_Unchecked(object sender, RoutedEventArgs e)
        {
            _MainWindowViewModel.EnableScheduler = Visibility.Visible;
            Global.NotifySchedulerStateToService(false);
        }

        /// <summary>
        /// To handle CloseBtn event in MVSchedulerWindow GUI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The exit entry is written to the audit trail before Close raises Window_Closing,
                // which asks for confirmation.
                AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D",
                  Global.ResourceProvider.GetString("MVSchedulerExited"), AMSComLaunch.AMSUserName);
                this.Close();
            }
            catch (Exception ex)
            { }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowSnapOnHelpDocument();
            }
            catch (Exception ex)
            { }
        }

        private void BtnBrowseReports_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ReportFile = string.Empty;
                SWF.OpenFileDialog BrowserReport = new SWF.OpenFileDialog();
                BrowserReport.Filter = "Data Files (*.html)|*.*";
                BrowserReport.DefaultExt = "html";
                // The chosen file is opened with Process.Start, which hands it to the application
                // registered for its type.
                bool result = Convert.ToBoolean(BrowserReport.ShowDialog());
                if (result)
                {
                    ReportFile = BrowserReport.FileName;
                    Process.Start(ReportFile);
                }
            }
            catch (Exception ex)
            { }
        }

        private void lstCurrentSchedulerDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the edit, delete and properties buttons in step with the current list whenever
            // its selection changes.
            EnableDisableControls();
        }
        #endregion

        #region Help Methods
        private void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // There is always help!
            e.CanExecute = true;
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ShowSnapOnHelpDocument();
        }

        /// <summary>
        /// To handle Help event in MVSchedulerWindow GUI
        /// Show Help Document
        /// </summary>
        private void ShowSnapOnHelpDocument()
        {
            try
            {
                // The topic depends on the tab: the current tab opens the current-status topic,
                // and both history tabs open the test-history topic.
                string helpFile = SnapOnApplication.GetAbsoultePath("\\GalravioMvScheduler.chm");
                string TopicFile = TbItemCurrent.IsSelected ? "ViewingCurrentTestStatus.htm" : "ViewingTestHistory.htm";
               
                SWF.Help.ShowHelp(null, helpFile, TopicFile);
            }

            catch (Exception ex)
            { }
        }
        #endregion

        /// <summary>
        /// The dialog raises PropertyChanged with "OnApply" to ask for a connection test, which
        /// saveReport_PropertyChanged runs while the dialog is still open.
        /// </summary>
        private void btnSaveReport_Click(object sender, RoutedEventArgs e)
        {
            SaveReport saveReport = new SaveReport(Global.ResourceProvider, true);
            saveReport.Owner = this;
            saveReport.Title = Global.GetString("SaveReportOptional");
            saveReport.PropertyChanged += new PropertyChangedEventHandler(saveReport_PropertyChanged);
            saveReport.ShowDialog();
        }

        void saveReport_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveReport saveReport = sender as SaveReport;
            try
            {
                
                // Only "OnApply" triggers a test: a folder target is tested with its path,
                // otherwise the FTP settings are used, and the service's result and message are
                // written back to the dialog.
                if (e.PropertyName == "OnApply")
                {
                    string resultMessage=string.Empty;
                    if (saveReport.IsSaveReportToFolder())
                    {
                        saveReport.TestingStatus = Global.WCFConnection._ChannelProxy.TestSaveReportToFolder(saveReport.SaveReportToFolderPath(),out resultMessage);
                        saveReport.ExceptionMessage = resultMessage;
                    }
                    else
                    {
                        Dictionary<string, string> Parameters = saveReport.GetFTPSettings();
                        // All five keys must be present; a missing key throws, and the catch logs
                        // it and marks the test as failed.
                        saveReport.TestingStatus = Global.WCFConnection._ChannelProxy.TestSaveReportinFTP(Parameters["FilePath"], Parameters["Host"], Parameters["Port"], Parameters["UserName"], Parameters["Password"],out resultMessage);
                        saveReport.ExceptionMessage = resultMessage;
                    }
                }
            }
            catch (Exception ex)
            { 
                // Any failure during the test, including service errors, is logged at info level
                // and reported to the dialog as a failed test.
                SOLRELIO.Log.Info(ex.Message);
                saveReport.TestingStatus = false;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
          
        }

    }
}
