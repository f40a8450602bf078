using System.Xml.Serialization;

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// TriggerSettingsMonthly has a DaysOfMonth of its own, indexed by day number 1 to 31, but does
    /// not implement this interface.
    /// </summary>
    public interface ITriggerSettingsMonthly
    {
        /// <summary>
        /// Gets or sets a value indicating which months to occur.
        /// </summary>
        /// <value>The month.</value>
		bool[] Month { get; set; }

        /// <summary>
        /// Gets or sets a value indicating which days of the month to occur.
        /// </summary>
        /// <value>The days of month.</value>       
        bool[] DaysOfMonth { get; set; }

        /// <summary>
        /// Gets or sets a value containing weekdays settings.
        /// </summary>
        /// <value>The week day.</value>
		ITriggerSettingsMonthlyWeekDay WeekDay { get; set; }
    }
}
