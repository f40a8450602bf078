namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// Gives the value for weekly occurance of trigger time.Enables them to be 
    /// triggered on a weekly basis.
    /// </summary>
    public interface ITriggerSettingsWeekly
    {
        /// <summary>
        /// Gets or sets a value indicating on which days of the week to trigger a task.
        /// </summary>
        /// <value>The days of week.</value>
        bool[] DaysOfWeek { get; set; }
    }
}
