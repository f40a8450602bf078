/*
 * Covers how RunCheck(now) decides a run and reschedules. It returns true once when TriggerTime is
 * at or before now, records the scheduled time in LastTriggerTime, and moves TriggerTime past now
 * by the trigger's step. IsDueInPast marks a firing that came well after its time. The steps
 * covered are daily intervals, flagged weekdays, flagged month days and hourly intervals. A
 * one-shot trigger disables itself after firing, and a disabled trigger never fires.
 */
using System;
using SOLRELIO.DortaTro.WPFCore;
using Xunit;

namespace WPFCore.Tests
{
    /// <summary>
    /// The rules the service's scheduler polls with: Trigger.RunCheck(now) on each definition.
    /// </summary>
    public class TriggerTests
    {
        [Fact]
        public void DailyTriggerFiresOnceWhenDueAndMovesOnByItsInterval()
        {
            var trigger = new TriggerSettingsDaily { TriggerTime = new DateTime(2025, 1, 2, 8, 30, 0), Interval = 1, Enabled = true };

            // One second before the due time does not fire.
            Assert.False(trigger.RunCheck(new DateTime(2025, 1, 2, 8, 29, 59)));
            Assert.True(trigger.RunCheck(new DateTime(2025, 1, 2, 8, 30, 10)));
            Assert.False(trigger.IsDueInPast);
            // LastTriggerTime keeps the scheduled time, not the later now that was passed in.
            Assert.Equal(new DateTime(2025, 1, 2, 8, 30, 0), trigger.LastTriggerTime);
            Assert.Equal(new DateTime(2025, 1, 3, 8, 30, 0), trigger.TriggerTime);
            // The same now no longer fires because TriggerTime has moved to Jan 3, so repeated
            // polls within one period run the task only once.
            Assert.False(trigger.RunCheck(new DateTime(2025, 1, 2, 8, 30, 10)));

            // After a stop of the service the trigger fires once, late, and lands after now.
            Assert.True(trigger.RunCheck(new DateTime(2025, 1, 5, 9, 0, 0)));
            // The Jan 3 time was missed by days, so the trigger fires once and steps daily through
            // Jan 3, 4 and 5 at 8:30, all before 9:00, to Jan 6.
            Assert.True(trigger.IsDueInPast);
            Assert.Equal(new DateTime(2025, 1, 6, 8, 30, 0), trigger.TriggerTime);

            // The default interval (-1) is a one-shot: it fires, then disables itself.
            var once = new TriggerSettingsDaily { TriggerTime = new DateTime(2025, 1, 2, 8, 30, 0), Enabled = true };
            // A now exactly equal to TriggerTime fires, so the due comparison is inclusive.
            Assert.True(once.RunCheck(new DateTime(2025, 1, 2, 8, 30, 0)));
            Assert.False(once.Enabled);
            // Once disabled, the trigger stays silent even at a later due time.
            Assert.False(once.RunCheck(new DateTime(2025, 1, 9, 8, 30, 0)));
        }

        [Fact]
        public void WeeklyMonthlyAndHourlyTriggersPickTheNextFlaggedTime()
        {
            // Jan 6 2025 is a Monday, so Monday and Thursday are flagged and the next runs are Thu
            // Jan 9, then Mon Jan 13.
            var weekly = new TriggerSettingsWeekly { TriggerTime = new DateTime(2025, 1, 6, 10, 0, 0), Enabled = true };
            weekly.DaysOfWeek[(int)DayOfWeek.Monday] = true;
            weekly.DaysOfWeek[(int)DayOfWeek.Thursday] = true;
            Assert.True(weekly.RunCheck(new DateTime(2025, 1, 6, 10, 0, 5)));
            Assert.Equal(new DateTime(2025, 1, 9, 10, 0, 0), weekly.TriggerTime);
            Assert.True(weekly.RunCheck(new DateTime(2025, 1, 9, 10, 0, 0)));
            Assert.Equal(new DateTime(2025, 1, 13, 10, 0, 0), weekly.TriggerTime);

            // Day 31 is skipped in a month without one.
            var monthly = new TriggerSettingsMonthly { TriggerTime = new DateTime(2025, 1, 31, 6, 0, 0), Enabled = true };
            // DaysOfMonth is indexed by day number, so index 31 means the 31st.
            monthly.DaysOfMonth[31] = true;
            Assert.True(monthly.RunCheck(new DateTime(2025, 1, 31, 6, 0, 0)));
            // February 2025 has no 31st, so the next run after Jan 31 is Mar 31.
            Assert.Equal(new DateTime(2025, 3, 31, 6, 0, 0), monthly.TriggerTime);

            // Hourly steps keep the minute of the first trigger.
            var hourly = new TriggerSettingsHourly { TriggerTime = new DateTime(2025, 1, 2, 10, 15, 0), Interval = 2, Enabled = true };
            // With a two-hour step from 10:15, the next times are 12:15 and then 14:15, the first
            // after 13:40. The run is late, so IsDueInPast is set.
            Assert.True(hourly.RunCheck(new DateTime(2025, 1, 2, 13, 40, 0)));
            Assert.True(hourly.IsDueInPast);
            Assert.Equal(new DateTime(2025, 1, 2, 14, 15, 0), hourly.TriggerTime);

            // Enabled is left at its default, so the trigger neither fires nor moves its
            // TriggerTime.
            var disabled = new TriggerSettingsHourly { TriggerTime = new DateTime(2025, 1, 2, 10, 15, 0) };
            Assert.False(disabled.RunCheck(new DateTime(2025, 1, 2, 13, 40, 0)));
            Assert.Equal(new DateTime(2025, 1, 2, 10, 15, 0), disabled.TriggerTime);
        }
    }
}
