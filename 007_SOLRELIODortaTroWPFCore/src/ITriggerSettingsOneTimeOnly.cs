namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// Gives the value for the triggered date and time to occur once
    /// </summary>
    public interface ITriggerSettingsOneTimeOnly
    {
        /// <summary>
        /// Gets or sets current time that a task will be triggered.
        /// </summary>
        /// <value>The date.</value>
        string XMLDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to start the one time only trigger.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        bool Active { get; set; }
    }
}
