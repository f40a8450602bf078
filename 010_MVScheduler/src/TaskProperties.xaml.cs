/*
 * Shows one meter verification task and lets its transmitter tag be edited. The constructor keeps
 * the task and fills the time zone text, and the labels are set on Loaded from strings looked up
 * by key. Any text change marks the tag as modified. Closing then writes the new tag into the task
 * and saves either that task or the group that lists it, and shows an error box if the save
 * throws.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.Windows;

namespace MVScheduler
{
    /// <summary>
    /// Interaction logic for TaskProperties.xaml
    /// </summary>
    public partial class TaskProperties : Window
    {
        #region Private Members     
        /// <summary>
        /// Set by Control_TextChanged and never cleared, so after any edit every later close saves.
        /// </summary>
        private bool _IsTransmitterTagModified = false;
        MeterVerificationTaskDefinition _MVTask = null;
        #endregion


        #region Constructor
        public TaskProperties(MeterVerificationTaskDefinition mvtask)
        {
            InitializeComponent();
            _MVTask = mvtask;
            TxtTimeZone.Text = GetCurrentTimeZoneInfo();
            this.Icon = new BitmapImage(new Uri("pack://application:,,,/MVScheduler;component\\Images\\GalravioMvScheduler.ico"));
            this.Loaded += new RoutedEventHandler(TaskProperties_Loaded);
        }
        #endregion

        void TaskProperties_Loaded(object sender, RoutedEventArgs e)
        {
            this.ApplyLabels();
        }

        private void ApplyLabels()
        {
            this.TaskPropertiesWindow.Title = Global.GetString("TaskProperties");
            this.GrpSheduleProperties.Header = Global.GetString("DeviceInfo");
            this.tbAMSTag.Text = Global.GetString("AMSTag");
            this.tbManufacturer.Text = Global.GetString("Manufacturer");
            this.tbDeviceType.Text = Global.GetString("DeviceType");
            this.tbDevRev.Text = Global.GetString("DevRev");
            this.LblDeviceID.Text = Global.GetString("HARTDeviceID");
            this.LblTransmiterTag.Text = Global.GetString("TransmitterTag");
            this.GrpTestInformation.Header = Global.GetString("TestInformation");
            this.tbTestName.Text = Global.GetString("Test_Name");
            this.tbNote.Text = Global.GetString("Note");
            this.tbOutputBehavior.Text = Global.GetString("OutputBehavior");
            this.GrpScheduleProperties.Header = Global.GetString("ScheduleProperties");
            this.NxtSchedldTime.Text = Global.GetString("NxtScheduledTest");
            this.tbTimeZone.Text = Global.GetString("TimeZone");
            this.btnClose.Content = Global.GetString("Close");
        }
        /// <summary>
        /// On close button save a modified transmitter tag and close the window
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // The tag is saved only after an edit, and only when the text is not exactly one
            // space. An empty text still passes and is saved as empty.
            if (_IsTransmitterTagModified && TxtTransmitterTag.Text != " ")
            {
                _MVTask.FFDeviceTag = TxtTransmitterTag.Text;
                // The save runs before Close. Because btnClose is IsCancel, pressing Esc also
                // comes through this handler and saves. A device of a group is saved with its group.
                MeterVerificationGroupTaskDefinition group = Global.TaskDefinitionList == null ? null : Global.TaskDefinitionList.OfType<MeterVerificationGroupTaskDefinition>().FirstOrDefault(g => g.DeviceList.Contains(_MVTask));
                try
                {
                    Global.UpdateOrCreateTask(group != null ? group : _MVTask);
                }
                catch (Exception)
                {
                    // A failed save is reported, but the window still closes and the task object
                    // keeps the new tag.
                    DPIMessageBox.Show(Global.GetString("SchedulerServiceLost"), Global.GetString("MVSchedulerTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Error);
                }
            }

            this.Close();
        }

        /// <summary>
        /// Looks up a system zone whose id equals the current zone's standard name and returns its
        /// display name. For example, the standard name "Pacific Standard Time" matches that id.
        /// When no zone has the id, the text is empty.
        /// </summary>
        private string GetCurrentTimeZoneInfo()
        {
            TimeZoneInfo timezoneInfo;
            TimeZone tz = TimeZone.CurrentTimeZone;
            try
            {
                timezoneInfo = TimeZoneInfo.FindSystemTimeZoneById(tz.StandardName);
                return timezoneInfo.DisplayName;
            }
            catch (TimeZoneNotFoundException)
            {
            }
            return "";
        }

        private void Control_TextChanged(object sender, TextChangedEventArgs e)
        {
            this._IsTransmitterTagModified = true;                
        }

    }
}
