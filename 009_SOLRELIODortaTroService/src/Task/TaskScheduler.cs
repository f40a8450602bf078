/*
 * Runs saved task definitions when their triggers come due. A timer fires every Interval
 * milliseconds. Its handler stops the timer, locks the collection and checks each enabled trigger
 * against the current time. Due group meter-verification definitions start through
 * GroupMVExecuter, and other definitions through an executer type looked up in configuration; the
 * timer then restarts while Enabled. The add, remove, update and query methods lock the same
 * collection, so they never overlap a polling pass. The scheduler saves and loads itself as XML,
 * and setting Enabled starts or stops the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Timers;
using NLog;

using SOLRELIO;
using SOLRELIO.Util;
using SOLRELIO.DortaTro.WPFCore;

namespace SOLRELIO.DortaTro.Service.Task
{
    public class TaskScheduler
    {
        #region Class Members

        [XmlIgnore]
        SnapOnService _SnapOnService;

        [XmlIgnore]
        TaskCollection _taskItems;
        /// <summary>
        /// Timer period in milliseconds, 500 by default. It is copied to the timer only when Start
        /// runs, and a value of zero or less makes that call throw ArgumentException.
        /// </summary>
        int _Interval = 500;
        bool _Enabled;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler and the
        /// public methods can run at the same time.
        /// </summary>
        System.Timers.Timer _triggerTimer;

        private static readonly Logger _Log = LogManager.GetLogger("TaskScheduler");
        #endregion

        #region Class Construction/Destruction
        public TaskScheduler()
            : base()
        {
            _taskItems = new TaskCollection();
            _triggerTimer = new System.Timers.Timer();
            // The timer is created stopped; only setting Enabled to true starts it.
            _triggerTimer.Elapsed += new System.Timers.ElapsedEventHandler(this._triggerTimer_Elapsed);
        }
        #endregion

        #region Class Event Handlers
        /// <summary>
        /// Stopping first keeps a slow pass from overlapping the next tick. The finally block
        /// restarts the timer only if Enabled is still true, so clearing Enabled during a pass
        /// keeps it stopped. An exception from RunCheck or a start call ends the pass early, but
        /// the lock is still released.
        /// </summary>
        private void _triggerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ///... Stop Timer
            _triggerTimer.Stop();
            System.Threading.Monitor.Enter(_taskItems);
            try
            {
                foreach (SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition taskDefinition in TriggerItems)
                {
                    // Each due definition gets a new executer on every pass in which it is due;
                    // this loop keeps no record of earlier starts.
                    if (taskDefinition.Trigger.Enabled && taskDefinition.Trigger.RunCheck(DateTime.Now))
                    {
                        // Group definitions bypass the configuration lookup in StartTask and
                        // always use GroupMVExecuter.
                        if (taskDefinition is SOLRELIO.DortaTro.WPFCore.MeterVerificationGroupTaskDefinition)
                        {
                            GroupMVExecuter groupMVExecuter = new GroupMVExecuter();
                            SOLRELIO.DortaTro.WPFCore.MeterVerificationGroupTaskDefinition groupTaskDef = taskDefinition as SOLRELIO.DortaTro.WPFCore.MeterVerificationGroupTaskDefinition;
                            groupMVExecuter.GroupTaskDefinition = groupTaskDef;
                            groupMVExecuter.Start();
                        }
                        else
                        {
                            StartTask(taskDefinition);
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
                if (_Enabled)
                    _triggerTimer.Start();
            }
        }
        #endregion

        #region Public Properties
        public int Interval
        {
            get { return _Interval; }
            set { _Interval = value; }
        }

        public bool Enabled
        {
            get { return _Enabled; }
            // Setting true calls Start even when already running, which re-applies the current
            // Interval. Set Interval before Enabled for a new value to take effect.
            set
            {
                _Enabled = value;
                if (_Enabled)
                {
                    this.Start();
                }
                else
                {
                    this.Stop();
                }
            }
        }
        #endregion
        #region Class Methods
        /// <summary>
        /// Finds the executer type named by item.TaskExecuterName in taskTypeSection, creates it
        /// with its parameterless constructor and starts it. Each missing step is logged at Debug
        /// level only and skips the task, and the result of Start is ignored.
        /// </summary>
        private void StartTask(SnapOnTaskDefinition item)
        {
            Configuration.Section taskTypeSection = Global.Configuration.GetSection("taskTypeSection");
            if (taskTypeSection == null)
            {
                _Log.Debug("StartTask: taskTypeSection is NULL!!!");
                return;
            }
            Typing.TypeDefinition taskDefinition = taskTypeSection.GetElement(item.TaskExecuterName) as Typing.TypeDefinition;
            if (taskDefinition == null)
            {
                _Log.Debug("StartTask: taskDefinition is NULL!!!");
                return;
            }
            ISnapOnTask task = Activator.CreateInstance(taskDefinition.ObjectType) as ISnapOnTask;
            if (task == null)
            {
                _Log.Debug("StartTask: ISnapOnTask is NULL!!!");
                return;
            }
            task.TaskDefinition = item;
            task.Start();
        }

        /// <summary>
        /// Returns the new item's index, or -1 when a definition with the same ID exists or adding
        /// throws; the exception case logs nothing. For example, on an empty list the first add
        /// returns 0, a second ID returns 1, and repeating the first ID returns -1.
        /// </summary>
        public int AddTrigger(SnapOnTaskDefinition item)
        {
            System.Threading.Monitor.Enter(_taskItems);
            Int32 returnValue = -1;
            bool IsTaskIDExit = false;
            try
            {
                // first check if Task is already there in the list.
                foreach (SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition taskDefinition in TriggerItems)
                {
                    if (taskDefinition.ID == item.ID)
                    {
                        IsTaskIDExit = true;
                        break;
                    }
                }

                if (!IsTaskIDExit)
                {
                    returnValue = _taskItems.Add(item);
                }
                else
                {
                    _Log.Error(string.Format("StartTask: Task ID {0} already there in the Task List!!!", item.ID));
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }
            return returnValue;
        }
        
        public bool RemoveTrigger(SnapOnTaskDefinition item)
        {
            // A null item throws here, before any lock is taken.
            return this.RemoveTrigger(item.ID);
        }

        /// <summary>
        /// Removes only the first definition with this ID, and returns false when none matches.
        /// </summary>
        public bool RemoveTrigger(string itemID)
        {
            System.Threading.Monitor.Enter(_taskItems);
            SnapOnTaskDefinition recordForRemovingFromCollection = null;
            bool retVal = false;
            try
            {

                foreach (SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition taskDefinition in TriggerItems)
                {
                    if (taskDefinition.ID == itemID)
                    {
                        recordForRemovingFromCollection = taskDefinition;
                        break;
                    }
                }
                if (recordForRemovingFromCollection != null)
                {
                    TriggerItems.Remove(recordForRemovingFromCollection);
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                TaskScheduler._Log.Error("Exception at RemoveTrigger ", ex);
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }
            return retVal;
        }

        /// <summary>
        /// Replaces the definition with the same ID by removing it and appending the new one, so
        /// its position moves to the end. An unknown ID adds nothing and returns -1. For example,
        /// with [A, B, C], updating B gives [A, C, B] and returns 2.
        /// </summary>
        public int UpdateTrigger(SnapOnTaskDefinition item)
        {
            System.Threading.Monitor.Enter(_taskItems);
            SnapOnTaskDefinition recordForUpdating = null;
            Int32 returnValue = -1;

            try
            {
                foreach (SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition taskDefinition in TriggerItems)
                {
                    if (taskDefinition.ID == item.ID)
                    {
                        recordForUpdating = taskDefinition;
                        break;
                    }
                }
                if (recordForUpdating != null)
                {
                    TriggerItems.Remove(recordForUpdating);
                    returnValue = TriggerItems.Add(item);
                }
            }
            catch (Exception ex)
            {
                TaskScheduler._Log.Error("Exception at UpdateTrigger ", ex);
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }

            return returnValue;
        }

        /// <summary>
        /// Copies the references into a new list under the lock, so later adds or removes do not
        /// change the result, though the definitions themselves are shared.
        /// </summary>
        public SnapOnTaskDefinitionList GetTasksList()
        {
            SnapOnTaskDefinitionList taskList = new SnapOnTaskDefinitionList();
            System.Threading.Monitor.Enter(_taskItems);

            try
            {
                foreach (SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition taskDefinition in TriggerItems)
                {
                    taskList.Add(taskDefinition);
                }
            }
            catch (Exception ex)
            {
                TaskScheduler._Log.Error("Exception at GetTasksList ", ex);
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }

            return taskList;
        }

        /// <summary>
        /// Returns the first definition with this ID, or null when none matches.
        /// </summary>
        public SnapOnTaskDefinition GetTask(string taskID)
        {
            SnapOnTaskDefinition task = null;
            System.Threading.Monitor.Enter(_taskItems);
            try
            {
                foreach (SOLRELIO.DortaTro.WPFCore.SnapOnTaskDefinition taskDefinition in TriggerItems)
                {
                    if (taskDefinition.ID == taskID)
                    {
                        task = taskDefinition;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                TaskScheduler._Log.Error("Exception at GetTask ", ex);
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }

            return task;
        }

        /// <summary>
        /// Returns null when the section is missing; a child that is not a TypeDefinition throws
        /// NullReferenceException.
        /// </summary>
        private static Type[] GetTaskDefinitionTypes()
        {
            Configuration.Section section = SOLRELIO.DortaTro.Service.Global.Configuration.GetSection("taskDefinitionTypeSection");
            Type[] retVal = null;
            if (section == null)
            {
                TaskScheduler._Log.Error("GetTaskDefinitionTypes: taskDefinitionTypeSection is null!!!");
                return retVal;
            }
            retVal = new Type[section.Children.Count];
            int i = 0;
            foreach (Configuration.IConfigurationElement element in section.Children)
            {
                Configuration.ElementDefinition elementDefinition = (Configuration.ElementDefinition)element;
                Typing.TypeDefinition typeDefinition = elementDefinition as Typing.TypeDefinition;
                retVal[i] = typeDefinition.ObjectType;
                i++;
            }
            return retVal;
        }

        private static XmlSerializer _xmlSerializer;
        private static readonly object _xmlSerializerLock = new object();

        /// <summary>
        /// The lock makes all callers share one serializer, built on first use; types added to
        /// configuration afterwards are not picked up by it.
        /// </summary>
        private static XmlSerializer GetSerializer()
        {
            lock (_xmlSerializerLock)
            {
                if (_xmlSerializer == null)
                    _xmlSerializer = new XmlSerializer(typeof(TaskScheduler), GetTaskDefinitionTypes());
                return _xmlSerializer;
            }
        }

        /// <summary>
        /// Writes the public Interval, Enabled and TriggerItems properties.
        /// </summary>
        public string ToXML()
        {
            XmlSerializer xs = GetSerializer();
            TextWriter writer = new StringWriter();
            xs.Serialize(writer, this);
            writer.Close();
            return writer.ToString();
        }

        public void SaveTasksToFile(string fileName)
        {
            // The lock keeps the collection from changing while it is written. Errors are logged
            // and not rethrown, so callers cannot tell whether the file was saved.
            System.Threading.Monitor.Enter(_taskItems);
            try
            {
                File.WriteAllText(fileName, this.ToXML());
            }
            catch (System.Exception ex)
            {
                TaskScheduler._Log.Error("Exception at SaveTasksToFile ", ex);
            }
            finally
            {
                System.Threading.Monitor.Exit(_taskItems);
            }
        }

        public static TaskScheduler FromXMLFile(string xmlFileName)
        {
            TaskScheduler jobService;
            try
            {
                XmlSerializer xs = GetSerializer();
                TextReader reader = new StringReader(File.ReadAllText(xmlFileName));
                // Deserializing sets Enabled through its setter, so a file saved with Enabled true
                // starts the timer here.
                jobService = (TaskScheduler)xs.Deserialize(reader);
                reader.Close();
            }
            catch (System.Exception ex)
            {
                // On any failure, including a missing file or missing serializer types, the result
                // is an empty scheduler that is already enabled with the 500 ms default.
                jobService = new TaskScheduler();
                jobService.Enabled = true;
                TaskScheduler._Log.Error("Exception at FromXMLFile", ex);
            }

            return jobService;
        }

        private void Start()
        {
            _triggerTimer.Interval = _Interval;
            _triggerTimer.Start();
        }


        private void Stop()
        {
            _triggerTimer.Stop();
        }

        #endregion

        /// <summary>
        /// This collection is also the object every lock in this class is taken on.
        /// </summary>
        public TaskCollection TriggerItems
        {
            get { return _taskItems; }
            set { _taskItems = value; }
        }


        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        // The customized type-safe TaskCollection
        public class TaskCollection : CollectionBase
        {
            // Get a particular item from the collection
            public SnapOnTaskDefinition this[int index]
            {
                get { return (SnapOnTaskDefinition)this.List[index]; }
                set { this.List[index] = value; }
            }

            // Add a new item to the collection
            public int Add(SnapOnTaskDefinition value)
            {
                return (this.List.Add(value));
            }

            // Get the index of a particular item
            public int IndexOf(SnapOnTaskDefinition value)
            {
                return (this.List.IndexOf(value));
            }

            // Insert a new item at a given position
            public void Insert(int index, SnapOnTaskDefinition value)
            {
                this.List.Insert(index, value);
            }

            // Remove a particular item from the collection
            public void Remove(SnapOnTaskDefinition value)
            {
                // CollectionBase throws ArgumentException when the value is not in the list.
                this.List.Remove(value);
            }

            // Check whether a particular item is in the collection
            public bool Contains(SnapOnTaskDefinition value)
            {
                return (this.List.Contains(value));
            }

            // Respond to a change in the CollectionBase
            protected override void OnInsert(int index, Object value)
            {
            }

            // Respond to a change in the CollectionBase
            protected override void OnRemove(int index, Object value)
            {
            }

            // Respond to a change in the CollectionBase
            protected override void OnSet(int index, Object oldValue, Object newValue)
            {
            }

            // Validate the inputs into the TaskCollection collection
            protected override void OnValidate(Object value)
            {
                // The typed methods already restrict values; this check also covers items added
                // through the IList interface of CollectionBase.
                if (!(value is SnapOnTaskDefinition))
                    throw new ArgumentException("Das angegebene Argument ist kein TaskScheduler-Element", "value");
            }

            private static readonly Logger _Log = LogManager.GetLogger("TaskCollection");
        }
    }
}
