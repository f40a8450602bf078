using System.Collections.ObjectModel;
using System.ComponentModel;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
    /// <summary>
    /// A node of the schedule tree of the add/edit task windows: a group ("Group"), a device under
    /// a group ("DeviceUnderGroup") or a device scheduled on its own ("Device"). Nodes of tasks
    /// already scheduled keep their definition.
    /// </summary>
    public class TaskNode : INotifyPropertyChanged
    {
        private string _Name;
        private readonly ObservableCollection<TaskNode> _Children = new ObservableCollection<TaskNode>();

        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public string NodeType { get; set; }

        public ObservableCollection<TaskNode> Children
        {
            get { return _Children; }
        }

        public AMSDeviceInfo DeviceInfo { get; set; }

        public MeterVerificationTaskDefinition Definition { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
