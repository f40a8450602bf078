using SOLRELIO.Common;

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// Trigger is the abstract TriggerSettings. The subclass assigned decides whether runs repeat
    /// hourly, daily, weekly or monthly.
    /// </summary>
    public interface ISnapOnTaskDefinition
    {
        string Name { get; set; }
        string TaskExecuterName { get; set; }
        string ID { get; set; }
        bool Enabled { get; set; }
        TriggerSettings Trigger { get; set; }
    }

    /// <summary>
    /// TaskStatus has only a getter here, so callers can read the status but only the
    /// implementation changes it.
    /// </summary>
    public interface ISnapOnTask
    {
        /// <summary>
        /// Task definition object
        /// </summary>
        ISnapOnTaskDefinition TaskDefinition { get; set; }
        
        /// <summary>
        /// Task status
        /// </summary>
        SOLRELIOTaskStatus TaskStatus { get; }
        
        /// <summary>
        /// Group name of the group the task belongs to.
        /// </summary>
        string GroupName { get; set; }

        /// <summary>
        /// Indicate the task is running.
        /// It is used in RunSync mode
        /// </summary>
        bool Inprogress { get; set; }

        /// <summary>
        /// Start task
        /// </summary>
        /// <returns>True if successful</returns>
        bool Start();

        /// <summary>
        /// Stop task
        /// </summary>
        /// <returns>True if successful</returns>
        bool Stop();

        /// <summary>
        /// Pause task
        /// </summary>
        /// <returns>True if successful</returns>
        bool Pause();

        /// <summary>
        /// Resume task
        /// </summary>
        /// <returns>True if successful</returns>
        bool Resume();
    }
}
