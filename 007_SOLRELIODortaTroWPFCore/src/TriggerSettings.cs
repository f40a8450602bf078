/*
 * Schedules when a task is next due. Each TriggerSettings subclass keeps one TriggerTime, and
 * RunCheck compares a supplied clock value against it. When the trigger is due, RunCheck calls the
 * subclass's FindNextTriggerDate, which moves TriggerTime strictly past that clock value. The
 * hourly and daily variants step by a fixed interval, while the weekly and monthly variants walk
 * forward one day at a time, so the time of day always carries over from the previous TriggerTime.
 * Because RunCheck changes the trigger, a second call with the same clock value returns false.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// XmlInclude and KnownType name the four subclasses so both XmlSerializer and the data
    /// contract serializer can write and read a derived instance held through a TriggerSettings
    /// reference; a new subclass needs both attributes added here.
    /// </summary>
    [Serializable, DataContract]
    [XmlInclude(typeof(TriggerSettingsHourly))]
    [XmlInclude(typeof(TriggerSettingsWeekly))]
    [XmlInclude(typeof(TriggerSettingsMonthly))]
    [XmlInclude(typeof(TriggerSettingsDaily))]
    [KnownType(typeof(TriggerSettingsHourly))]
    [KnownType(typeof(TriggerSettingsWeekly))]
    [KnownType(typeof(TriggerSettingsMonthly))]
    [KnownType(typeof(TriggerSettingsDaily))]
    public abstract class TriggerSettings
    {
        /// <summary>
        /// Default constructor for serialization "Do not REMOVE"
        /// </summary>
        public TriggerSettings()
        {
            // MaxValue keeps RunCheck from firing until a real time is assigned, since only a
            // check value equal to DateTime.MaxValue could reach it.
            TriggerTime = DateTime.MaxValue;
        }

        /// <summary>
        /// Run check.
        /// </summary>
        /// <param name="dateTimeToCheck">Datetime to check.</param>
        /// <returns>True if the trigger is due.</returns>
        public bool RunCheck(DateTime dateTimeToCheck)
        {
            // A disabled trigger never fires, whatever the times are.
            if (Enabled)
            {
                // The comparison is inclusive, so a check at exactly TriggerTime counts as due.
                if (dateTimeToCheck >= TriggerTime)
                {      
                    // The trigger is advanced before true is returned, so a repeat call with the
                    // same clock value finds TriggerTime already later and returns false.
                    FindNextTriggerDate(dateTimeToCheck);
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Finds the next trigger date.
        /// </summary>
        /// <param name="currentDate">Current date.</param>
        public abstract void FindNextTriggerDate(System.DateTime currentDate);
        /// <summary>
        /// Every subclass here overrides this with an empty body, so calling it leaves the trigger
        /// unchanged.
        /// </summary>
        public abstract void SyncCurrentTime(System.DateTime currentTime);

        private DateTime _TriggerTime;
        /// <summary>
        /// TriggerTime and Enabled are data members; LastTriggerTime and IsDueInPast are neither
        /// data members nor XML-serialized, so a deserialized trigger starts with default values
        /// for those two.
        /// </summary>
        [DataMember]
        public DateTime TriggerTime
        {
            get { return _TriggerTime; }
            set 
            {
                _TriggerTime = value;
            }
        }

        [XmlIgnore]
        public DateTime LastTriggerTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TriggerSettings"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// Set by FindNextTriggerDate to true when the trigger is handled more than 60 seconds
        /// after its TriggerTime.
        /// </summary>
        [XmlIgnore]
        public bool IsDueInPast
        {
            get;
            set;
        }
    }

    [Serializable, DataContract]
    public class TriggerSettingsHourly : TriggerSettings
    {

        [DataMember]
        public int Interval
        {
            get;
            set;
        }

        public TriggerSettingsHourly()
        {
            // The default step is one hour.
            Interval = 1;
        }
        /// <summary>
        /// Example: with TriggerTime 10:00, Interval 2 and currentDate 13:30, the loop visits 12:00
        /// (not past 13:30) and then 14:00, which becomes TriggerTime; IsDueInPast is true because
        /// the trigger was handled 3.5 hours late. Missed slots are skipped, not replayed.
        /// </summary>
        public override void FindNextTriggerDate(System.DateTime currentDate)
        {
             System.TimeSpan diff = currentDate.Subtract(TriggerTime);

            // Handling up to 60 seconds late still counts as on time.
            if (diff.TotalSeconds > 60)
            {
                IsDueInPast = true;
            }
            else
            {
                IsDueInPast = false;
            }

            // The time that fired is saved before TriggerTime is overwritten.
            LastTriggerTime = TriggerTime;
            DateTime dateTime = TriggerTime;
            // The do-while advances at least once, so the new time is always later than the one
            // that fired, even when currentDate equals the old TriggerTime.
            do
            {
                dateTime = dateTime.AddHours(Interval);
            } while (dateTime <= currentDate);

            TriggerTime = dateTime;

        }

        public override void SyncCurrentTime(DateTime currentTime)
        {
        }
    }
    [Serializable, DataContract]
    public class TriggerSettingsDaily : TriggerSettings
    {
        [DataMember]
        public int Interval
        {
            get;
            set;
        }

        public TriggerSettingsDaily()
        {
            // A value of -1 marks a one-shot daily trigger; FindNextTriggerDate disables it after
            // its first firing instead of stepping.
            Interval = -1;
        }
        public override void FindNextTriggerDate(System.DateTime currentDate)
        {
            System.TimeSpan diff = currentDate.Subtract(TriggerTime);

            if (diff.TotalSeconds > 60)
            {
                IsDueInPast = true;
            }
            else
            {
                IsDueInPast = false;
            }

            LastTriggerTime = TriggerTime;
            // The trigger is disabled but TriggerTime stays at the time that fired, so RunCheck
            // returns false until Enabled is set again.
            if (Interval == -1)
            {
                Enabled = false;
                return;
            }

            DateTime dateTime = TriggerTime;
            // Steps whole days from the old TriggerTime. For example, with Interval 3, a
            // TriggerTime of day 1 at 08:00 and a currentDate of day 5 at 12:00, the loop gives
            // day 4 at 08:00 (not yet past) and then day 7 at 08:00.
            do
            {
                dateTime = dateTime.AddDays(Interval);
            } while (dateTime <= currentDate);


            TriggerTime = dateTime;
        }

        public override void SyncCurrentTime(DateTime currentTime)
        {
        }
    }

    [Serializable, DataContract]
    public class TriggerSettingsWeekly : TriggerSettings
    {
        [DataMember]
        public bool[] DaysOfWeek
        {
            get;
            set;
        }
        /// <summary>
        /// DaysOfWeek is indexed by System.DayOfWeek, with Sunday at 0 through Saturday at 6; every
        /// day starts unselected.
        /// </summary>
        public TriggerSettingsWeekly()
        {
            DaysOfWeek = new bool[7];
            for (int i = 0; i < 7; ++i)
            {
                DaysOfWeek[i] = false;
            }
        }
        public override void FindNextTriggerDate(System.DateTime currentDate)
        {
            System.TimeSpan diff = currentDate.Subtract(TriggerTime);

            if (diff.TotalSeconds > 60)
            {
                IsDueInPast = true;
            }
            else
            {
                IsDueInPast = false;
            }

            LastTriggerTime = TriggerTime;

            DateTime dateTime = TriggerTime;
            // The loop stops only on a day that is both selected and strictly after currentDate.
            // For example, with only Monday and Thursday set and a firing on Monday at 07:00,
            // Tuesday and Wednesday are skipped and the new time is Thursday at 07:00.
            do
            {
                dateTime = dateTime.AddDays(1);
            } while (!DaysOfWeek[(int)dateTime.DayOfWeek] || dateTime <= currentDate);

            TriggerTime = dateTime;
        }

        public override void SyncCurrentTime(DateTime currentTime)
        {
        }
    }

    [Serializable, DataContract]
    public class TriggerSettingsMonthly : TriggerSettings
    {
        /// <summary>
        /// This is the highest value DateTime.Day can take.
        /// </summary>
        private const byte LastDayOfMonthID = 31;

        [DataMember]
        public bool[] DaysOfMonth
        {
            get;
            set;
        }
        public TriggerSettingsMonthly()
        {
            // Sized 32 so DateTime.Day (1 to 31) indexes the array directly; index 0 is never
            // read.
            DaysOfMonth = new bool[32];
            for (int i = 0; i < LastDayOfMonthID + 1; ++i)
            {
                DaysOfMonth[i] = false;
            }
        }
        public override void FindNextTriggerDate(System.DateTime currentDate)
        {
            System.TimeSpan diff = currentDate.Subtract(TriggerTime);

            if (diff.TotalSeconds > 60)
            {
                IsDueInPast = true;
            }
            else
            {
                IsDueInPast = false;
            }

            LastTriggerTime = TriggerTime;

            DateTime dateTime = TriggerTime;

            // Walks day by day, so a day such as the 31st is reached only in months that have it:
            // with only DaysOfMonth[31] set, a firing on the 31st of March passes over April and
            // lands on the 31st of May.
            do
            {
                dateTime = dateTime.AddDays(1);
            } while ((DaysOfMonth[dateTime.Day] == false) || (dateTime <= currentDate));

            TriggerTime = dateTime;
        }

        public override void SyncCurrentTime(DateTime currentTime)
        {
        }
    }

    /// <summary>
    /// TriggerItem contains information about the time to trigger a snapon task
    /// It can occur once, or reoccur on a daily,weekly,monthly or hourly basis
    /// </summary>
    [Serializable]
    public class TriggerItem
    {
        /// <summary>
        /// XmlIgnore keeps the task reference out of the XML form, so only Trigger is written.
        /// </summary>
        [XmlIgnore]
        public ISnapOnTask SnapOnTask;

        /// <summary>
        /// Declared as the abstract base; the XmlInclude list on TriggerSettings is what lets the
        /// concrete subclass survive a round trip through XML.
        /// </summary>
        public TriggerSettings Trigger;
        public TriggerItem()
        {
        }
        private DateTime LastDayOfMonth(DateTime date)
        {
            // Starting from day 1 means adding a month never clamps; stepping back one day then
            // gives the month's last day, so a date in February of a leap year yields the 29th.
            DateTime result = new DateTime(date.Year, date.Month, 1);
            result = result.AddMonths(1);
            result = result.AddDays(-1);
            return result;
        }
        /// <summary>
        /// Returns a zero-based count of how often date's weekday has occurred in its month up to
        /// and including date: when the 1st falls on that weekday, the 15th is the third match
        /// (days 1, 8 and 15) and the method returns 2.
        /// </summary>
        private int WeekDayOccurInMonth(DateTime date)
        {
            byte nOccurance = 0;
            for (int i = 1; i <= date.Day; i++)
            {
                if ((new DateTime(date.Year, date.Month, i)).DayOfWeek == date.DayOfWeek)
                    nOccurance++;
            }
            // Subtracts one because date itself is always counted, which makes the first
            // occurrence 0.
            return nOccurance - 1;
        }
        private bool IsLastWeekDayInMonth(DateTime date)
        {
            // If the same weekday one week later falls in the next month, it is that month's first
            // occurrence (0), so date is the last one in its own month; the 24th of a 31-day month
            // moves to the 31st and returns false.
            return WeekDayOccurInMonth(date.AddDays(7)) == 0;
        }
    }
}
