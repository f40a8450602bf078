namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// Gives the value of trigger time for Daily +Trigger Time interval , enables to say to occur daily. 
    /// </summary>
    public interface ITriggerSettingsDaily
    {
        /// <summary>
        /// Gets or sets a value indicating which date day after which to occur. It is based on the StartDate 
        /// </summary>
        /// <value>The days.</value>
        ushort Interval { get; set; }
    }
}
