using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using MVSnapOnDB;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler.ViewModels
{
    /// <summary>
    /// The main window's lists: the scheduled tasks (one row per standalone task and one per device
    /// of a group), the stored MV reports and the scheduler's run history; and which tab's buttons
    /// show.
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        private const string NextTimeFormat = "dddd, MMMM d, yyyy HH:mm";

        private ObservableCollection<CurrentTask> _CurrentTasksList = new ObservableCollection<CurrentTask>();
        private ObservableCollection<History> _HistoryList = new ObservableCollection<History>();
        private ObservableCollection<SchedulerHistory> _SchedulerHistoryList = new ObservableCollection<SchedulerHistory>();
        private Visibility _EnableScheduler = Visibility.Visible;
        private Visibility _IsCurrentTab = Visibility.Visible;
        private Visibility _IsHistoryTab = Visibility.Collapsed;
        private Visibility _IsSchedulerHistoryTab = Visibility.Collapsed;

        public MainWindowViewModel()
        {
            UpdateCurrentTasksList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<CurrentTask> CurrentTasksList
        {
            get { return _CurrentTasksList; }
        }

        public ObservableCollection<History> HistoryList
        {
            get { return _HistoryList; }
        }

        public ObservableCollection<SchedulerHistory> SchedulerHistoryList
        {
            get { return _SchedulerHistoryList; }
        }

        public Visibility EnableScheduler
        {
            get { return _EnableScheduler; }
            set { _EnableScheduler = value; NotifyPropertyChanged("EnableScheduler"); }
        }

        public Visibility IsCurrentTab
        {
            get { return _IsCurrentTab; }
            set { _IsCurrentTab = value; NotifyPropertyChanged("IsCurrentTab"); }
        }

        public Visibility IsHistoryTab
        {
            get { return _IsHistoryTab; }
            set { _IsHistoryTab = value; NotifyPropertyChanged("IsHistoryTab"); }
        }

        public Visibility IsSchedulerHistoryTab
        {
            get { return _IsSchedulerHistoryTab; }
            set { _IsSchedulerHistoryTab = value; NotifyPropertyChanged("IsSchedulerHistoryTab"); }
        }

        /// <summary>
        /// Rebuilds the rows from Global.TaskDefinitionList. A grouped device shows its group's name
        /// and the group's trigger; a standalone task has an empty Group.
        /// </summary>
        public void UpdateCurrentTasksList()
        {
            _CurrentTasksList.Clear();
            if (Global.TaskDefinitionList == null)
                return;
            foreach (SnapOnTaskDefinition taskDef in Global.TaskDefinitionList)
            {
                MeterVerificationGroupTaskDefinition group = taskDef as MeterVerificationGroupTaskDefinition;
                if (group != null)
                {
                    foreach (MeterVerificationTaskDefinition device in group.DeviceList)
                        AddCurrentTask(device, group);
                }
                else if (taskDef is MeterVerificationTaskDefinition)
                {
                    AddCurrentTask((MeterVerificationTaskDefinition)taskDef, null);
                }
            }
        }

        private void AddCurrentTask(MeterVerificationTaskDefinition task, MeterVerificationGroupTaskDefinition group)
        {
            TriggerSettings trigger = group != null ? group.Trigger : task.Trigger;
            CurrentTask row = new CurrentTask();
            row.ListIndex = _CurrentTasksList.Count;
            row.AMSTag = task.Name;
            row.Group = group != null ? group.Name : "";
            row.TaskType = Global.GetString(task.Type.ToString());
            row.Frequency = GetFrequency(trigger);
            row.NextTime = trigger != null ? trigger.TriggerTime.ToString(NextTimeFormat, CultureInfo.CurrentCulture) : "";
            row.MVTaskDefinition = task;
            row.MVGroupDefinition = group;
            _CurrentTasksList.Add(row);
        }

        /// <summary>
        /// The repeat of a trigger as the Frequency column shows it, e.g. "Every 2 Day(s)" or
        /// "Weekly: Mon, Thu".
        /// </summary>
        public static string GetFrequency(TriggerSettings trigger)
        {
            if (trigger is TriggerSettingsHourly)
                return string.Format("{0} {1} {2}", Global.GetString("Every"), ((TriggerSettingsHourly)trigger).Interval, Global.GetString("Hours"));
            if (trigger is TriggerSettingsDaily)
            {
                int interval = ((TriggerSettingsDaily)trigger).Interval;
                return interval == -1 ? Global.GetString("Once")
                    : string.Format("{0} {1} {2}", Global.GetString("Every"), interval, Global.GetString("Days"));
            }
            if (trigger is TriggerSettingsWeekly)
            {
                bool[] days = ((TriggerSettingsWeekly)trigger).DaysOfWeek;
                string[] names = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames;
                return Global.GetString("Weekly") + ": " + string.Join(", ", Enumerable.Range(0, 7).Where(i => days[i]).Select(i => names[i]));
            }
            if (trigger is TriggerSettingsMonthly)
            {
                bool[] days = ((TriggerSettingsMonthly)trigger).DaysOfMonth;
                return Global.GetString("Monthly") + ": " + string.Join(", ", Enumerable.Range(1, 31).Where(i => days[i]));
            }
            return "";
        }

        /// <summary>
        /// Rows of the stored reports, newest first. TimeStamp reads back through
        /// Convert.ToDateTime as exactly the report's DateTime, by which the report is found again.
        /// </summary>
        public void UpdateHistoryWindow()
        {
            _HistoryList.Clear();
            List<MVReport> reports = Global.MeterVerificationContext.GetAllMVReports();
            if (reports == null)
                return;
            foreach (MVReport report in reports.OrderByDescending(r => r.DateTime))
            {
                _HistoryList.Add(new History()
                {
                    AMSTag = report.AMSTag,
                    Group = report.TaskGroupName,
                    TaskType = report.SourceType == (int)MeterVerificationSourceTypes.MV_TASK ? Global.GetString("MeterVerification") : Global.GetString("OnDemand"),
                    Status = report.Result == null ? Global.GetString("Aborted") : (report.Result.Value ? Global.GetString("Pass") : Global.GetString("Fail")),
                    TimeStamp = ToTimeStamp(report.DateTime)
                });
            }
        }

        /// <summary>
        /// Rows of the scheduler's runs, newest first. The service records a run at its trigger
        /// time, while the run's report is stored at the device's start time; a run that stored a
        /// report (passed, failed or aborted) shows the time of the scheduled report of its tag
        /// nearest to the trigger time, so Properties and Generate Report find that report.
        /// </summary>
        public void UpdateSchedulerHistoryWindow()
        {
            _SchedulerHistoryList.Clear();
            List<MVSchedulerHistory> runs = Global.MeterVerificationContext.GetAllMVSchedulerHistory();
            if (runs == null)
                return;
            List<MVReport> reports = (Global.MeterVerificationContext.GetAllMVReports() ?? new List<MVReport>())
                .Where(r => r.DateTime != null && r.SourceType == (int)MeterVerificationSourceTypes.MV_TASK).ToList();
            foreach (MVSchedulerHistory run in runs.OrderByDescending(r => r.TaskRunTime))
            {
                DateTime? runTime = run.TaskRunTime;
                if (run.TaskStatusCode >= TaskResultCodes.MVPassed && run.TaskStatusCode <= TaskResultCodes.MVDeviceAborted)
                {
                    MVReport report = reports.Where(r => r.AMSTag == run.AMSTag)
                        .OrderBy(r => Math.Abs((r.DateTime.Value - run.TaskRunTime).Ticks)).FirstOrDefault();
                    if (report != null)
                        runTime = report.DateTime;
                }
                _SchedulerHistoryList.Add(new SchedulerHistory()
                {
                    AMSTag = run.AMSTag,
                    Group = run.TaskGroupName,
                    TaskType = Global.GetString("MeterVerification"),
                    RunResult = TaskResultCodes.GetResult(run.TaskStatusCode),
                    RunTime = ToTimeStamp(runTime)
                });
            }
        }

        /// <summary>
        /// Drops the rows of the given AMS tag.
        /// </summary>
        public void RemoveTask(string amsTag)
        {
            foreach (CurrentTask row in _CurrentTasksList.Where(t => t.AMSTag == amsTag).ToList())
                _CurrentTasksList.Remove(row);
        }

        /// <summary>
        /// Date and time with the fraction of a second kept, so that Convert.ToDateTime gives the
        /// same value back in any culture.
        /// </summary>
        public static string ToTimeStamp(DateTime? dateTime)
        {
            return dateTime == null ? "" : dateTime.Value.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
