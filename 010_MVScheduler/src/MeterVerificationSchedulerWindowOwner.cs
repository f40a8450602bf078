using System.Windows;

namespace MVScheduler
{
    /// <summary>
    /// Window owner for COM Server environment.
    /// </summary>
    public static class MeterVerificationSchedulerWindowOwner
    {
        /// <summary>
        /// Starts null; assign it before any dialog needs it as owner.
        /// </summary>
        public static Window WindowOwner { get; set; }
    }
}
