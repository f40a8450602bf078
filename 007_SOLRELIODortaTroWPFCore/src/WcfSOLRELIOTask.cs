using System;
using System.Runtime.Serialization;
using SOLRELIO.Common;
using SOLRELIO.UI;

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// This class is wcf complaint cone of SolreLioTask
    /// </summary>
    [DataContract]
    public class WcfSOLRELIOTask
    {
        private string _Name;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
}

        /// <summary>
        /// This member variable holds the status of the task
        /// </summary>
        protected WcfSOLRELIOTaskStatus _Status;
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        [DataMember]
        public WcfSOLRELIOTaskStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
        private string _ID;
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        [DataMember]
        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
}
        private int _Priority;
        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        [DataMember]
        public int Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
}
        private int _Address;
        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        [DataMember]
        public int Address
        {
            get { return _Address; }
            set { _Address = value; }
}

        /// <summary>
        /// Constructor to create the SOLRELIOTask
        /// </summary>
        /// <param name="taskName">Name of the task</param>
        public WcfSOLRELIOTask(string taskName)
        {
            // These defaults apply only when this constructor runs. DataContractSerializer does
            // not call it, so a received task keeps whatever Priority and ID the sender wrote.
            _Name = string.Empty;
            _ID = Guid.Empty.ToString();
            _Priority = 4;

            _Name = taskName;
        }

        /// <summary>
        /// Converts Wcf Task to SOLRELIO Task
        /// Due to lack of cloning features with the existing variables, a shortcut is taken here.
        /// For simplicity sake, this way is used for cloning.As the time present cannot say the 
        /// extent of change in future or else there are lot of other options,also used, but did not
        /// work as expected.
        /// </summary>
        /// <returns>SOLRELIOTask</returns>
        public SOLRELIOTask CloneToSOLRELIOTask()
        {
            // The constructor already sets the name, so the Name assignment repeats it. Status
            // goes through WcfStatus, which maps by numeric value.
            SOLRELIOTask task = new SOLRELIOTask(this.Name);

            task.Name = this.Name;
            task.ID = ID;
            task.Priority = Priority;
            task.Address = Address;
            task.Status = WcfStatus.SOLRELIOTaskStatus(Status);
            return task;
        }
        
        /// <summary>
        /// Converts SOLRELIO Task to Wcf Task
        /// </summary>
        /// <param name="task">SolreLio Task</param>
        /// <returns>Wcf Task</returns>
        public static WcfSOLRELIOTask CloneToWcfSOLRELIOTask(SOLRELIOTask task)
        {
            // task must not be null, since its Name is read first.
            WcfSOLRELIOTask wcfTask = new WcfSOLRELIOTask(task.Name);

            wcfTask.Name = task.Name;
            wcfTask.ID = task.ID;
            wcfTask.Priority = task.Priority;
            wcfTask.Address = task.Address;
            wcfTask.Status = WcfStatus.WcfSOLRELIOTaskStatus(task.Status);
            return wcfTask;
        }
}

    /// <summary>
    /// Both conversions are plain enum casts, so WcfSOLRELIOTaskStatus and SOLRELIOTaskStatus must
    /// share numeric values member for member. Reordering or inserting a member in either enum
    /// changes the mapping with no compile error.
    /// </summary>
    public static class WcfStatus
    {
        public static WcfSOLRELIOTaskStatus WcfSOLRELIOTaskStatus(SOLRELIOTaskStatus status)
        {
            return (WcfSOLRELIOTaskStatus)status;
        }

        public static SOLRELIOTaskStatus SOLRELIOTaskStatus(WcfSOLRELIOTaskStatus status)
        {
            return (SOLRELIOTaskStatus)status;
        }
    }

    /// <summary>
    /// Items are keyed by ID, so adding two definitions with the same ID throws. KnownType lets the
    /// derived definitions travel inside this collection.
    /// </summary>
    [CollectionDataContract]
    [KnownType(typeof(MeterVerificationTaskDefinition))]
    [KnownType(typeof(MeterVerificationGroupTaskDefinition))]
    public class SnapOnTaskDefinitionList : System.Collections.ObjectModel.KeyedCollection<string, SnapOnTaskDefinition>
    {
        protected override string GetKeyForItem(SnapOnTaskDefinition item)
        {
            return item.ID;
        }
    }
}
