using System;
using System.Xml.Serialization;

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// Both are flag arrays, and the interface fixes no length. Implementers and readers must agree
    /// on the indexing.
    /// </summary>
    public interface ITriggerSettingsMonthlyWeekDay
    {
        /// <summary>
        /// Gets or sets a value indicating which occurance of a weekday to occur
        /// </summary>
        /// <value>The week number.</value>
        bool[] WeekNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating which weekday to occur.
        /// </summary>
        /// <value>The day of week.</value>
        bool[] DayOfWeek { get; set; }
    }
}
