/*
 * Window for adding or editing meter verification tasks. It keeps the scheduled devices and groups
 * as TaskNode items in _Nodes, which the tree shows, and keeps the trigger, output, test, customer
 * and e-mail settings in one _Settings object. Every constructor calls Initialize, which loads the
 * AMS device list through Global and then calls ShowSettings to copy _Settings into the controls.
 * On OK, ReadSettings parses the controls back into _Settings, and TaskBuilder turns the nodes
 * plus those settings into task definitions that Global saves. The customer and e-mail dialogs get
 * _Settings by ref, so anything they change is saved along with the rest.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.Windows;

namespace MVScheduler
{
    /// <summary>
    /// Adds and edits scheduled tasks. The AMS devices the scheduler supports are listed on the
    /// left; the right tree holds the tasks being edited (devices of their own and groups of
    /// devices). The repeat, test, output, customer and e-mail settings of the window go into the
    /// edited task, and into every task added here.
    /// </summary>
    public partial class EditTask : Window
    {
        /// <summary>
        /// Bound to the tree: top-level nodes are devices or groups, and a group's children are
        /// devices.
        /// </summary>
        private readonly ObservableCollection<TaskNode> _Nodes = new ObservableCollection<TaskNode>();
        /// <summary>
        /// Settings copied into the edited task and into each task built from the tree when OK is
        /// clicked.
        /// </summary>
        private MeterVerificationTaskDefinition _Settings = new MeterVerificationTaskDefinition();
        /// <summary>
        /// Null when adding tasks; ApplyLabels uses it to pick the window title.
        /// </summary>
        private MeterVerificationTaskDefinition _EditedTask;
        /// <summary>
        /// Set only when a grouped device is edited; the customer and e-mail dialogs then get the
        /// group too.
        /// </summary>
        private MeterVerificationGroupTaskDefinition _EditedGroup;
        /// <summary>True when the tree holds the whole schedule, which is then saved as one list.</summary>
        protected bool _WholeSchedule;

        /// <summary>
        /// An empty window (AddTask fills the tree with the schedule).
        /// </summary>
        protected EditTask()
        {
            InitializeComponent();
            // Runs while _EditedTask is still null, so the title reads "AddTask"; AddTask fills
            // the tree after this returns.
            Initialize();
        }

        /// <summary>
        /// Edits a scheduled task, or, for a grouped device, its group.
        /// </summary>
        public EditTask(MeterVerificationTaskDefinition task, MeterVerificationGroupTaskDefinition group)
        {
            InitializeComponent();
            // When a group is given, the whole group is edited, and its settings, not the
            // device's, fill the controls.
            _EditedTask = group ?? task;
            _EditedGroup = group;
            _Settings.Trigger = _EditedTask.Trigger;
            _Settings.MVOutputType = _EditedTask.MVOutputType;
            _Settings.MeterVerificationTestInfo = _EditedTask.MeterVerificationTestInfo;
            _Settings.MeterVerificationCustomerInfo = _EditedTask.MeterVerificationCustomerInfo;
            _Settings.MeterVerificationEmailAccountInfo = _EditedTask.MeterVerificationEmailAccountInfo;
            // The tree starts with just the edited task or group, built by TaskBuilder.
            foreach (TaskNode node in TaskBuilder.CreateNodes(new SnapOnTaskDefinition[] { _EditedTask }))
                _Nodes.Add(node);
            // Called last so that the title and the controls reflect the edited task and the
            // settings copied above.
            Initialize();
        }

        /// <summary>
        /// A new task for the device the MV application asks for (its AddTask XML), with the test
        /// and customer info it sent.
        /// </summary>
        public EditTask(string amsData, bool launchedFromMV)
        {
            InitializeComponent();
            // Runs first because it refreshes Global.DeviceInfoList, which CreateTaskFromLaunchXml
            // looks the device up in.
            Initialize();
            MeterVerificationTaskDefinition task = TaskBuilder.CreateTaskFromLaunchXml(amsData, Global.DeviceInfoList);
            _Settings.MeterVerificationTestInfo = task.MeterVerificationTestInfo;
            _Settings.MeterVerificationCustomerInfo = task.MeterVerificationCustomerInfo;
            // The launched device is added at the top level, outside any group.
            _Nodes.Add(TaskBuilder.CreateDeviceNode(task.AMSDeviceInfo, null, "Device"));
            // Shown again because _Settings changed after Initialize already displayed it.
            ShowSettings();
        }

        /// <summary>
        /// Adding to the bound collection updates the tree; AddTask uses this to load the existing
        /// schedule.
        /// </summary>
        protected void AddNodes(IEnumerable<TaskNode> nodes)
        {
            foreach (TaskNode node in nodes)
                _Nodes.Add(node);
        }

        private void Initialize()
        {
            Icon = new BitmapImage(new Uri("pack://application:,,,/MVScheduler;component\\Images\\GalravioMvScheduler.ico", UriKind.Absolute));
            ApplyLabels();
            TreeSchedule.ItemsSource = _Nodes;
            try
            {
                // The list is fetched again each time the window opens; if the service call fails,
                // Global.DeviceInfoList keeps its previous value.
                Global.DeviceInfoList = Global.WCFConnection._ChannelProxy.GetAvailableDeviceList();
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error("EditTask: the AMS device list could not be read", ex);
            }
            // Only the devices TaskBuilder reports as supported can be picked.
            LstDevices.ItemsSource = TaskBuilder.GetSupportedDevices(Global.DeviceInfoList);
            ShowSettings();
        }

        private void ApplyLabels()
        {
            EditTaskWindow.Title = Global.GetString(_EditedTask == null ? "AddTask" : "EditTask");
            GrpAvailableDevices.Header = Global.GetString("AvailableDevices");
            GrpScheduledDevices.Header = Global.GetString("ScheduledDevices");
            BtnMoveRight.Content = MnuMoveRight.Header = Global.GetString("AddDevice");
            BtnNewGroup.Content = Global.GetString("NewGroup");
            MnuRename.Header = Global.GetString("RenameGroup");
            MnuRemove.Header = Global.GetString("Remove");
            GrpTrigger.Header = Global.GetString("ScheduleProperties");
            // ShowSettings and ReadSettings compare SelectedIndex with TaskBuilder.Once through
            // Monthly, so this item order must match those indices.
            CmbRepeat.ItemsSource = new string[] { Global.GetString("Once"), Global.GetString("Hourly"), Global.GetString("Daily"), Global.GetString("Weekly"), Global.GetString("Monthly") };
            TbStartTime.Text = Global.GetString("StartTime");
            TbInterval.Text = Global.GetString("Interval");
            TbDays.Text = Global.GetString("Days");
            GrpTestInformation.Header = Global.GetString("TestInformation");
            TbTestName.Text = Global.GetString("Test_Name");
            TbNote.Text = Global.GetString("Note");
            TbOutputBehavior.Text = Global.GetString("OutputBehavior");
            // The same three OutputState values, in this order, map a selected index to
            // MVOutputType and back in ShowSettings and ReadSettings.
            CmbOutputBehavior.ItemsSource = new int[] { (int)OutputState.HoldLastMeasurement, (int)OutputState.HoldFault, (int)OutputState.ContinueMeasurement }
                .Select(i => Global.GetOutputType(i)).ToList();
            BtnCustomerInfo.Content = Global.GetString("CustomerInfo");
            BtnEmailNotification.Content = Global.GetString("EmailNotification");
            BtnOk.Content = Global.GetString("res_Ok");
            BtnCancel.Content = Global.GetString("res_Cancel");
        }

        /// <summary>
        /// Puts the settings into the controls; a task without a trigger starts as "once", an hour
        /// from now.
        /// </summary>
        private void ShowSettings()
        {
            TriggerSettings trigger = _Settings.Trigger;
            // A task with no trigger starts one hour from now; with a trigger, its TriggerTime
            // supplies both the date and the time.
            DateTime start = trigger != null ? trigger.TriggerTime : DateTime.Now.AddHours(1);
            DpStartDate.SelectedDate = start.Date;
            TxtStartTime.Text = start.ToString("HH:mm", CultureInfo.InvariantCulture);
            // Defaults for "once"; the branches below replace them for repeating triggers.
            TxtInterval.Text = "1";
            TxtDays.Text = "";
            CmbRepeat.SelectedIndex = TaskBuilder.Once;
            if (trigger is TriggerSettingsHourly)
            {
                CmbRepeat.SelectedIndex = TaskBuilder.Hourly;
                TxtInterval.Text = ((TriggerSettingsHourly)trigger).Interval.ToString();
            }
            else if (trigger is TriggerSettingsDaily && ((TriggerSettingsDaily)trigger).Interval != -1)
            {
                CmbRepeat.SelectedIndex = TaskBuilder.Daily;
                TxtInterval.Text = ((TriggerSettingsDaily)trigger).Interval.ToString();
            }
            else if (trigger is TriggerSettingsWeekly)
            {
                CmbRepeat.SelectedIndex = TaskBuilder.Weekly;
                bool[] days = ((TriggerSettingsWeekly)trigger).DaysOfWeek;
                // Index 0 is Sunday in AbbreviatedDayNames, so with English names DaysOfWeek true
                // at 1 and 3 shows as "Mon,Wed".
                TxtDays.Text = string.Join(",", Enumerable.Range(0, 7).Where(i => days[i]).Select(i => CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[i]));
            }
            else if (trigger is TriggerSettingsMonthly)
            {
                CmbRepeat.SelectedIndex = TaskBuilder.Monthly;
                bool[] days = ((TriggerSettingsMonthly)trigger).DaysOfMonth;
                // Days of the month are indexed 1 to 31 directly, so flags at 1 and 15 show as
                // "1,15".
                TxtDays.Text = string.Join(",", Enumerable.Range(1, 31).Where(i => days[i]));
            }
            TxtTestName.Text = _Settings.MeterVerificationTestInfo != null ? _Settings.MeterVerificationTestInfo.TestName : "";
            TxtNote.Text = _Settings.MeterVerificationTestInfo != null ? _Settings.MeterVerificationTestInfo.TestNote : "";
            // IndexOf gives -1 when MVOutputType is none of the three values, which leaves no item
            // selected.
            CmbOutputBehavior.SelectedIndex = new int[] { (int)OutputState.HoldLastMeasurement, (int)OutputState.HoldFault, (int)OutputState.ContinueMeasurement }
                .ToList().IndexOf(_Settings.MVOutputType);
        }

        /// <summary>
        /// Takes the settings from the controls; false (with a message) when the start time,
        /// interval or days cannot be read.
        /// </summary>
        private bool ReadSettings()
        {
            DateTime time;
            int interval = 1;
            // "H:mm" accepts both "9:05" and the "09:05" that ShowSettings writes; for "once" the
            // interval text is not read, so interval stays 1.
            if (DpStartDate.SelectedDate == null
                || !DateTime.TryParseExact(TxtStartTime.Text.Trim(), "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
                || (CmbRepeat.SelectedIndex != TaskBuilder.Once && !int.TryParse(TxtInterval.Text, out interval)) || interval < 1)
            {
                DPIMessageBox.Show(Global.GetString("InvalidSchedule"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                return false;
            }
            int repeat = CmbRepeat.SelectedIndex;
            // A weekly task uses 7 flags indexed from Sunday; every other repeat uses 32 so a day
            // of the month is its own index, with 0 unused.
            bool[] days = repeat == TaskBuilder.Weekly ? new bool[7] : new bool[32];
            string[] dayNames = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
            // Days may be separated by commas or spaces, and a day given twice just sets the same
            // flag again.
            foreach (string day in TxtDays.Text.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only weekly tasks match day names, ignoring case; every other repeat goes
                // straight to the number check.
                int index = repeat == TaskBuilder.Weekly ? Array.FindIndex(dayNames, name => string.Compare(name, day, true) == 0) : -1;
                // A number is also accepted for weekly tasks (0 to 6); monthly tasks take 1 to 31,
                // so "0" and "32" are rejected, and any other repeat takes 0 to 31.
                if (index < 0 && (!int.TryParse(day, out index) || index < (repeat == TaskBuilder.Monthly ? 1 : 0) || index >= days.Length))
                {
                    DPIMessageBox.Show(Global.GetString("InvalidSchedule"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                    return false;
                }
                days[index] = true;
            }
            // Only weekly and monthly tasks need at least one day; for other repeats an empty list
            // passes.
            if ((repeat == TaskBuilder.Weekly || repeat == TaskBuilder.Monthly) && !days.Contains(true))
            {
                DPIMessageBox.Show(Global.GetString("InvalidSchedule"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Warning);
                return false;
            }
            // The selected date at midnight plus the parsed time, so a date plus "14:30" starts at
            // 14:30 on that day.
            _Settings.Trigger = TaskBuilder.CreateTrigger(repeat, DpStartDate.SelectedDate.Value.Date + time.TimeOfDay, interval, days);
            _Settings.MeterVerificationTestInfo = new MeterVerificationTestInfo(TxtTestName.Text, TxtNote.Text);
            // With nothing selected, the previous MVOutputType is kept.
            if (CmbOutputBehavior.SelectedIndex >= 0)
                _Settings.MVOutputType = new int[] { (int)OutputState.HoldLastMeasurement, (int)OutputState.HoldFault, (int)OutputState.ContinueMeasurement }[CmbOutputBehavior.SelectedIndex];
            return true;
        }

        /// <summary>
        /// Schedules the selected devices: under the selected group, else each on its own. A device
        /// already in the tree is not added again.
        /// </summary>
        private void BtnMoveRight_Click(object sender, RoutedEventArgs e)
        {
            TaskNode group = TreeSchedule.SelectedItem as TaskNode;
            // With a device node selected, the click does nothing; only a group or no selection is
            // valid.
            if (group != null && group.NodeType != "Group")
                return;
            foreach (AMSDeviceInfo device in LstDevices.SelectedItems)
            {
                // Compares the AMS tag with top-level names and their children's names, so a
                // device whose tag matches a group name is skipped as well.
                if (_Nodes.Any(n => n.Name == device.AMSTag || n.Children.Any(c => c.Name == device.AMSTag)))
                    continue;
                if (group != null)
                    group.Children.Add(TaskBuilder.CreateDeviceNode(device, null, "DeviceUnderGroup"));
                else
                    _Nodes.Add(TaskBuilder.CreateDeviceNode(device, null, "Device"));
            }
        }

        private void BtnNewGroup_Click(object sender, RoutedEventArgs e)
        {
            string name = TxtGroupName.Text.Trim();
            // An empty name, or one already used at the top level, is ignored without a message.
            if (name.Length > 0 && !_Nodes.Any(n => n.Name == name))
                _Nodes.Add(new TaskNode() { Name = name, NodeType = "Group" });
        }

        private void MnuRename_Click(object sender, RoutedEventArgs e)
        {
            TaskNode group = TreeSchedule.SelectedItem as TaskNode;
            string name = TxtGroupName.Text.Trim();
            // Only groups can be renamed, and only to a non-empty name.
            if (group != null && group.NodeType == "Group" && name.Length > 0)
                group.Name = name;
        }

        private void MnuRemove_Click(object sender, RoutedEventArgs e)
        {
            TaskNode node = TreeSchedule.SelectedItem as TaskNode;
            if (node == null)
                return;
            // Removing a group also removes its devices; a device not found at the top level is
            // removed from whichever group holds it.
            if (!_Nodes.Remove(node))
            {
                foreach (TaskNode group in _Nodes)
                    group.Children.Remove(node);
            }
        }

        private void BtnCustomerInfo_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets _Settings by ref, so it can replace the settings object that
            // BtnOk_Click then saves.
            CustomInformation dialog = _EditedGroup != null ? new CustomInformation(_EditedGroup, ref _Settings) : new CustomInformation(ref _Settings);
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        private void BtnEmailNotification_Click(object sender, RoutedEventArgs e)
        {
            EmailNotification dialog = _EditedGroup != null ? new EmailNotification(_EditedGroup, ref _Settings) : new EmailNotification(ref _Settings);
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Saves through Global: the whole schedule as one list (adds, removals and group changes
        /// are sent to the service), or each task of the tree.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // If the input cannot be read, the window stays open so it can be corrected.
            if (!ReadSettings())
                return;
            try
            {
                // The edited task receives the settings directly, as well as through the task list
                // built next.
                if (_EditedTask != null)
                    TaskBuilder.ApplySettings(_EditedTask, _Settings);
                List<SnapOnTaskDefinition> tasks = TaskBuilder.CreateTaskList(_Nodes, _Settings);
                if (_WholeSchedule)
                {
                    // The service gets the whole list in one call, so it can work out the adds,
                    // removals and group changes.
                    Global.UpdateOrCreateTaskList(tasks);
                }
                else
                {
                    foreach (SnapOnTaskDefinition task in tasks)
                        Global.UpdateOrCreateTask(task);
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error("EditTask: the tasks could not be saved", ex);
                DPIMessageBox.Show(Global.GetString("SchedulerServiceLost"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Error);
            }
            // Reached after an error as well, so the window closes whether or not the save worked.
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without ReadSettings, so nothing in the controls is saved.
            Close();
        }
    }
}
