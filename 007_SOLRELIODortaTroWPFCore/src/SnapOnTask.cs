using System;
using SOLRELIO.Common;
using System.Xml.Serialization;

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// This class contains static variables containing the values
    /// for the various MeterVerificationTask() result codes.
    /// </summary>
    public static class TaskResultCodes
    {
        /// <summary>
        /// Codes start at 1. Zero and any other unlisted value have no message, and changing a
        /// value changes what GetResult returns for it.
        /// </summary>
        public const int MVPassed = 1;
        public const int MVFailed = 2;
        public const int MVManualAborted = 3;
        public const int MVDeviceAborted = 4;
        public const int ServerFailedToStart = 5;
        public const int DeviceFailedToConnect = 6;
        public const int MVNotEnabled = 7;
        public const int ECPNotConnected = 8;
        public const int MVFailedToStart = 9;
        public const int DeviceNotMatching = 10;
        public const int DueTimeInPast = 11;
        public const int SchedulerNotEnabled = 12;
        public const int MVCommunicationLost = 13;

        /// <summary>
        /// Takes the result code and turns it into a string
        /// to list out for the user to read in the CSV and
        /// the MeterVerificationManager
        /// </summary>
        /// <param name="code"></param>
        /// <returns>String that is used for display.</returns>
        public static string GetResult(int code)
        {
            // Unknown codes give an empty string, never null. Manual and device aborts share one
            // message.
            switch (code)
            {
                case TaskResultCodes.MVPassed:
                    {
                        return "Meter Verification measurement completed. Meter PASSED verification. Meter meets factory specification.";
                    }
                case TaskResultCodes.MVFailed:
                    {
                        return "Meter Verification measurement completed. Meter FAILED verification. CAUTION: Meter may not meet factory specification.";
                    }
                case TaskResultCodes.MVManualAborted:
                case TaskResultCodes.MVDeviceAborted:
                    {
                        return "Meter Verification measurement completed. Meter ABORTED verification. CAUTION: Meter may not meet factory specifications.";
                    }
                case TaskResultCodes.ServerFailedToStart:
                    {
                        return "OPC server failed to start!";
                    }
                case TaskResultCodes.DeviceFailedToConnect:
                    {
                        return "Device failed to connect!";
                    }
                case TaskResultCodes.MVNotEnabled:
                    {
                        return "Meter Verification is not enabled!";
                    }
                case TaskResultCodes.ECPNotConnected:
                    {
                        return "Meter Verification could not be started. Ensure 800 Enhanced Core Processor is connected before starting Meter Verification.";
                    }
                case TaskResultCodes.MVFailedToStart:
                    {
                        return "Meter Verification could not be started. 1. Ensure that the GALRAVIOSnapOnServiceUser is part of the AMS active user group with write permissions. 2. Check device and sensor availability and connection wiring. 3. Ensure that a valid DD has been installed.";
                    }
                case TaskResultCodes.DeviceNotMatching:
                    {
                        return "Task is not run due to device mismatching!";
                    }
                case TaskResultCodes.DueTimeInPast:
                    {
                        return "Task is discarded due to service was stopped in due time!";
                    }
                case TaskResultCodes.SchedulerNotEnabled:
                    {
                        return "Scheduler is not enabled."; 
                    }
                case TaskResultCodes.MVCommunicationLost:
                    {
                        return "Failed to read data from Device due to communiation lost. Please check device connectivity and reschedule the task";
                    }
                default:
                    {
                        return "";
                    }
            }
        }
    }

    /// <summary>
    /// A base class for all SnapOnTasks
    /// </summary>
    public abstract class SnapOnTask : ISnapOnTask
    {
        /// <summary>
        /// Only holds the value of the tasks current status. TaskStatus
        /// is used to request the task's current status.
        /// </summary>
        protected SOLRELIOTaskStatus _TaskStatus;

        /// <summary>
        /// Start task
        /// </summary>
        /// <returns>True if successful</returns>
        public abstract bool Start();
        
        /// <summary>
        /// Stop task
        /// </summary>
        /// <returns>True if successful</returns>
        public abstract bool Stop();
        
        /// <summary>
        /// Pause task
        /// </summary>
        /// <returns>True if successful</returns>
        public abstract bool Pause();
        
        /// <summary>
        /// Resume task
        /// </summary>
        /// <returns>True if successful</returns>
        public abstract bool Resume();

        /// <summary>
        /// Holds the settings of a SnapOnTask
        /// </summary>
        public ISnapOnTaskDefinition TaskDefinition
        {
            get;
            set;
        }

        /// <summary>
        /// Give the current status of the task
        /// Overriding classes of SnapOnTask should
        /// only return the current status of the
        /// task.
        /// </summary>
        public SOLRELIOTaskStatus TaskStatus
        {
            // Read-only from outside. Derived tasks change the status by setting _TaskStatus, the
            // only backing store for this value.
            get { return _TaskStatus; }
        }

        /// <summary>
        /// Indicates whether task is completed, 
        /// used in run sync mode.
        /// </summary>
        public bool Inprogress
        {
            get;
            set;
        }

        /// <summary>
        /// Give the task's name
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Group name of the task task belongs to. 
        /// </summary>
        public string GroupName
        {
            get;
            set;
        }

        /// <summary>
        /// Give the unqiue identifier for the task
        /// </summary>
        public string ID
        {
            get;
            set;
        }

        /// <summary>
        /// This variable gives a return code on the outcome
        /// of a run task
        /// </summary>
        public int ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Separate from the Enabled flag on Trigger.Trigger. The shown code never links the two.
        /// </summary>
        public bool Enabled
        {
            get;
            set;
        }

        public TriggerItem Trigger
        {
            get;
            set;
        }

        public DateTime TriggerTime
        {
            get
            {
                // Throws NullReferenceException if Trigger or its TriggerSettings is not assigned,
                // and nothing in this class assigns them.
                return Trigger.Trigger.TriggerTime; 
            }
        }
    }
}
