namespace SOLRELIO.DortaTro.Service
{
    /// <summary>
    /// FrequencyValue of a v2.4 schedule (ScheduleDeviceTaskInformation.xml); 0 is once a day.
    /// </summary>
    public enum TaskMVFrequency
    {
        Once_A_Day = 0,
        Twice_A_Day = 1,
        Once_Weekly = 2,
        Once_Monthly = 3,
        Twice_Monthly = 4
    }

    /// <summary>
    /// Bits of the weekday mask, the third field of a v2.4 ScheduledTime.
    /// </summary>
    public enum WeekDay
    {
        Sunday = 0x01,
        Monday = 0x02,
        Tuesday = 0x04,
        Wednesday = 0x08,
        Thrusday = 0x10,
        Friday = 0x20,
        Saturday = 0x40
    }

    public static class MVExtensions
    {
        /// <summary>
        /// NotificationType of an e-mail account: mail every result, or only failures.
        /// </summary>
        public enum MVEmailNotificationType
        {
            AllResults = 0,
            OnlyWhenFail = 1
        }
    }
}
