/*
 * Holds one scheduled task's row for binding: fixed tag, group and type strings, plus Status,
 * Frequency and NextTime, which raise PropertyChanged only when the new value differs. The task's
 * own and its group's definitions ride along as public fields.
 */
using System.ComponentModel;
using SOLRELIO.DortaTro.WPFCore;


namespace MVScheduler
{
    public class CurrentTask : INotifyPropertyChanged
    {
        public int ListIndex { get; set; }
        public string AMSTag { get; set; }
        public string Group { get; set; }
        public string TaskType { get; set; }

        private string _Status;
        public string Status { get { return _Status; } set { if (value != _Status) { _Status = value; NotifyPropertyChanged("Status"); } } }

        private string _Frequency;
        public string Frequency { get { return _Frequency; } set { if (value != _Frequency) { _Frequency = value; NotifyPropertyChanged("Frequency"); } } }

        private string _NextTime;
        public string NextTime { get { return _NextTime; } set { if (value != _NextTime) { _NextTime = value; NotifyPropertyChanged("NextTime"); } } }

        public MeterVerificationTaskDefinition MVTaskDefinition;
        public MeterVerificationGroupTaskDefinition MVGroupDefinition;

        public CurrentTask()
        {
            // Starts Status as an empty string rather than null, which also raises the first
            // change notification.
            Status = "";
        }

             
        #region INotifyPropertyChanged

        /// <summary>
        /// The event is backed by an explicit delegate field, so NotifyPropertyChanged can invoke
        /// it and subclasses can reach it.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        } 
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (_PropertyChanged != null)
                _PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
