/*
 * Runs one meter verification group on its own thread. Start creates an STA thread for Run and
 * returns at once. Run resolves the SchedulerService from the global container, sends it the group
 * definition and marks every non-null device as waiting. It then works through the device list one
 * device at a time, and each device's executer comes from the "taskTypeSection" configuration. Run
 * reads GroupTaskDefinition without a null check, so the property must be set before Start.
 */
using System;
using System.Linq;
using SOLRELIO.DortaTro.WPFCore;
using SOLRELIO.Configuration;
using SOLRELIO.Typing;
using System.Threading;

namespace SOLRELIO.DortaTro.Service
{
    class GroupMVExecuter
    {
        #region Static Variables
        /// <summary>
        /// Custom Logging for GroupMVExecuter
        /// </summary>
        private static readonly NLog.Logger Log = NLog.LogManager.GetLogger("GroupMVExecuter");

        #endregion

        #region Member Variables
        /// <summary>
        /// Holds the worker thread made by Start; nothing in this class joins it or stops it.
        /// </summary>
        Thread _TaskThread;
        /// <summary>
        /// A group of tasks
        /// </summary>
        public MeterVerificationGroupTaskDefinition GroupTaskDefinition
        {
            get;
            set;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Start the task
        /// </summary>
        public bool Start()
        {
            _TaskThread = new Thread(new ThreadStart(Run));
            // The apartment state has to be set before Thread.Start, because it cannot be changed
            // once the thread is running.
            _TaskThread.SetApartmentState(System.Threading.ApartmentState.STA);
            _TaskThread.Start();
            // Returns true as soon as the thread is launched, so the result says nothing about how
            // Run ends.
            return true;
        }
        /// <summary>
        /// Stop the task
        /// </summary>
        public bool Stop()
        {
            return true;
        }
        /// <summary>
        /// Pause the task
        /// </summary>
        public bool Pause()
        {
            return true;
        }
        /// <summary>
        /// Resume the task
        /// </summary>
        public bool Resume()
        {
            return true;
        }
        /// <summary>
        /// run the task
        /// </summary>
        public void Run()
        {
            SchedulerService schedulerService = Global.Container.Resolve<SchedulerService>();
            schedulerService.UpdateTask(GroupTaskDefinition);

            // Every queued device gets its waiting message before any device runs, so devices
            // further down the list show a status while earlier ones are still working.
            foreach (MeterVerificationTaskDefinition taskDefinition in GroupTaskDefinition.DeviceList)
            {
                if (taskDefinition != null)
                    schedulerService.MVProgressUpdate(taskDefinition, "Waiting to start Meter Verification...", -1, 0);
            }

            // The second pass runs the devices strictly in list order. An exception in one device
            // is caught and logged below, and the loop goes on to the next device.
            foreach (MeterVerificationTaskDefinition taskDefinition in GroupTaskDefinition.DeviceList)
            {

                try
                {
                    if (taskDefinition != null)
                    {
                        Section taskTypeSection = Global.Configuration.GetSection("taskTypeSection");
                        if (taskTypeSection != null)
                        {

                            // The device's TaskExecuterName is looked up as an element of the task
                            // type section. When no element has that name, the device is skipped.
                            TypeDefinition executerTypeSection = (((ConfigurationElement)taskTypeSection).GetElement(taskDefinition.TaskExecuterName)) as TypeDefinition;
                            if (executerTypeSection == null)
                            {
                                Log.Debug("StartTask: taskDefinition is NULL!!!");
                                continue;
                            }
                            // The type needs a public parameterless constructor. A type that does
                            // not implement ISnapOnTask gives null through "as" and is skipped.
                            ISnapOnTask NewWorkerTask = Activator.CreateInstance(executerTypeSection.ObjectType) as ISnapOnTask;
                            if (NewWorkerTask == null)
                            {
                                Log.Debug("StartTask: ISnapOnTask is NULL!!!");
                                continue;
                            }

                            // The worker gets the group's own device definition object, so the
                            // group trigger assigned next replaces the trigger on that object in
                            // DeviceList.
                            NewWorkerTask.TaskDefinition = taskDefinition;
                            // Add the trigger from the group trigger
                            NewWorkerTask.TaskDefinition.Trigger = GroupTaskDefinition.Trigger;

                            NewWorkerTask.GroupName = GroupTaskDefinition.Name;

                            // Only an MVTaskExecuter is waited for. Any other task type is started
                            // and the loop moves straight on to the next device.
                            NewWorkerTask.Start();
                            //wait till MV Exeuter completes its task
                            MVTaskExecuter executer = NewWorkerTask as MVTaskExecuter;
                            if (executer != null)
                            {
                                // 900000 ms is 15 × 60 × 1000, which is 15 minutes. If the timeout
                                // passes, an error is logged and the next device starts while this
                                // worker may still be running.
                                if (executer.WorkCompleteEvent.WaitOne(900000)) //15 mins
                                {
                                    Log.Debug("Run: MV worker thread terminated itself");
                                }
                                else
                                    Log.Error("Run: MV wait time up, MV worker thread not terminated by itself");
                            }
                        }
                        else
                            Log.Debug("StartTask: taskTypeSection is NULL!!!");

                    }
                }
                catch (Exception ex)
                {
                    Log.Debug("Exception at StartTask :", ex);
                }
            }
            
        }
        #endregion
    }
}
