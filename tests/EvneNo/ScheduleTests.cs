/*
 * Checks Schedule against daily, weekly and monthly rules, start and end boundaries, run-once,
 * repetition and rescheduling. Each test sets times through D and asks IsActive, GetNextRunTime
 * and ToString. UpdateRunTimes records a run, and later answers depend on it. InCulture swaps the
 * thread culture for text and week-start checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using EvneNo.Scheduling;
using Xunit;

namespace EvneNo.Tests {
    public class ScheduleTests {
        /// <summary>
        /// The old culture is restored in finally, so a failing assertion cannot leave the thread
        /// in the test culture.
        /// </summary>
        internal static void InCulture(string name, Action action) {
            var old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try {
                action();
            } finally {
                Thread.CurrentThread.CurrentCulture = old;
            }
        }

        /// <summary>
        /// All times fall in 2024, a leap year, which the February 29 checks rely on. Hours default
        /// to midnight.
        /// </summary>
        static DateTime D(int month, int day, int hour = 0) => new DateTime(2024, month, day, hour, 0, 0);

        [Fact]
        public void DailyRunsEveryIntervalFromStartBoundary() {
            // With a 2-day interval from a 9:00 start, the day two days later is active from 9:00
            // and the day between is not. Before the start boundary, the next run is the boundary
            // itself. After UpdateRunTimes, the rest of that day is inactive.
            var s = new Schedule { Enabled = true, ScheduleByDay = new ScheduleByDay { DaysInterval = 2 }, StartBoundary = D(6, 1, 9) };
            Assert.True(s.IsActive(D(6, 3, 10)));
            Assert.False(s.IsActive(D(6, 4, 10)));
            Assert.False(s.IsActive(D(6, 3, 8)));
            Assert.Equal(D(6, 5, 9), s.GetNextRunTime(D(6, 4, 10)));
            Assert.Equal(D(6, 1, 9), s.GetNextRunTime(D(5, 20, 12)));
            Assert.Equal("every 2 days", s.ToString());
            s.UpdateRunTimes(D(6, 3, 10));
            Assert.False(s.IsActive(D(6, 3, 11)));
            Assert.Equal(D(6, 5, 9), s.GetNextRunTime(D(6, 3, 11)));
        }

        [Fact]
        public void WeeklySkipsOffWeeks() {
            InCulture("en-US", () => {
                var s = new Schedule {
                    Enabled = true, StartRun = D(6, 3, 8),
                    ScheduleByWeek = new ScheduleByWeek { DaysOfWeek = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Friday }, WeeksInterval = 2 }
                };
                // StartRun falls on a Monday, so its week is on and the next week is off. Asking
                // from the Saturday of the start week gives midnight on the Monday two weeks after
                // the start.
                Assert.True(s.IsActive(D(6, 7, 12)));
                Assert.False(s.IsActive(D(6, 10, 12)));
                Assert.True(s.IsActive(D(6, 17, 12)));
                Assert.Equal(D(6, 17), s.GetNextRunTime(D(6, 8, 12)));
                Assert.Equal("Monday, Friday every 2 weeks", s.ToString());
                Assert.Equal(ScheduleType.Weekly, s.ScheduleType);
            });
        }

        [Fact]
        public void WeeklyWrapsToSundayInMondayFirstCulture() {
            InCulture("de-DE", () => {
                var week = new ScheduleByWeek { DaysOfWeek = new List<DayOfWeek> { DayOfWeek.Sunday } };
                // From a Saturday, the next Sunday is the following day, even though a
                // Monday-first culture puts that Sunday at the end of the current week.
                Assert.Equal(D(6, 16), week.GetNextRun(D(6, 15), D(6, 15)));
            });
        }

        [Fact]
        public void MonthlyDayOfWeekRuleMovesToNextAllowedMonth() {
            var month = new ScheduleByMonth {
                DayOfWeek = new DayOfWeekInMonth(DayOfWeekNumber.Second, DayOfWeek.Tuesday),
                Months = new List<Month> { Month.August, Month.June }
            };
            var s = new Schedule { Enabled = true, ScheduleByMonth = month };
            // The second Tuesday of June 2024 is the 11th and the 18th is the third. After it,
            // June has passed and August's second Tuesday is the 13th. The unsorted month list
            // prints in calendar order.
            Assert.True(s.IsActive(D(6, 11, 12)));
            Assert.False(s.IsActive(D(6, 18, 12)));
            Assert.Equal(D(8, 13), s.GetNextRunTime(D(6, 12, 12)));
            Assert.Equal("on second Tuesday of June, August", s.ToString());
        }

        [Theory]
        [InlineData(DayOfWeekNumber.Last, DayOfWeek.Friday, 5, 31, true)]
        [InlineData(DayOfWeekNumber.Last, DayOfWeek.Friday, 5, 24, false)]
        [InlineData(DayOfWeekNumber.First, DayOfWeek.Monday, 7, 1, true)]
        [InlineData(DayOfWeekNumber.Fourth, DayOfWeek.Monday, 7, 29, false)]
        public void DayOfWeekInMonthWindows(DayOfWeekNumber number, DayOfWeek day, int month, int dayOfMonth, bool active) {
            Assert.Equal(active, new DayOfWeekInMonth(number, day).IsActive(D(month, dayOfMonth)));
        }

        [Fact]
        public void MonthlyDaysWithLastDayAndYearWrap() {
            // 32 stands for the last day of the month: from June 20 that is June 30, and in
            // February 2024 it is the 29th. The days print sorted, with 1, 2, 3 joined into a
            // range. After August, January is the next allowed month, so the run moves to the next
            // year.
            var month = new ScheduleByMonth { DaysOfMonth = new List<int> { 32, 6, 2, 1, 5, 3 } };
            Assert.Equal(D(6, 30), month.GetNextRun(D(6, 20, 7), D(6, 1)));
            Assert.Equal(D(2, 29), month.GetNextRun(D(2, 10), D(2, 1)));
            Assert.True(month.IsActive(D(2, 29), D(2, 1)));
            month.Months = new List<Month> { Month.March, Month.January };
            Assert.Equal("on 1 - 3, 5, 6, Last Day of January, March", month.ToString());
            Assert.Equal(new DateTime(2025, 1, 1), month.GetNextRun(D(8, 10, 7), D(6, 1)));
            month = new ScheduleByMonth { DaysOfMonth = new List<int> { 29 }, Months = new List<Month> { Month.February } };
            // February 29 exists only in leap years, so from March 2024 the next run is four years
            // later.
            Assert.Equal(new DateTime(2028, 2, 29), month.GetNextRun(D(3, 1), D(3, 1)));
        }

        [Fact]
        public void EndBoundaryClosesTheDailyWindow() {
            // The 17:00 end boundary closes each day's window, and nothing runs after the boundary
            // date. Past the last window, GetNextRunTime returns null.
            var s = new Schedule {
                Enabled = true, ScheduleByDay = new ScheduleByDay { DaysInterval = 1 },
                StartBoundary = D(6, 1, 9), EndBoundary = D(6, 30, 17)
            };
            Assert.True(s.IsActive(D(6, 5, 12)));
            Assert.False(s.IsActive(D(6, 5, 18)));
            Assert.False(s.IsActive(D(7, 1, 12)));
            Assert.Equal(D(6, 6, 9), s.GetNextRunTime(D(6, 5, 18)));
            Assert.Null(s.GetNextRunTime(D(6, 30, 18)));
            InCulture("en-US", () => Assert.Equal("6/1/2024 9:00 AM - 6/30/2024 5:00 PM", s.BoundariesToString()));
        }

        [Fact]
        public void RunOnceRunsOnlyOnce() {
            // A ScheduleByDay with no interval counts as run-once: the first time asked is a run,
            // and after UpdateRunTimes there is no next run.
            var s = new Schedule { Enabled = true, ScheduleByDay = new ScheduleByDay() };
            Assert.True(s.IsRunOnce);
            Assert.Equal("once", s.ToString());
            Assert.True(s.IsActive(D(6, 1, 8)));
            Assert.Equal(D(6, 1, 8), s.GetNextRunTime(D(6, 1, 8)));
            s.UpdateRunTimes(D(6, 1, 8));
            Assert.False(s.IsActive(D(6, 2, 8)));
            Assert.Null(s.GetNextRunTime(D(6, 2, 8)));
        }

        [Fact]
        public void RepetitionRepeatsWithinDuration() {
            // After the 8:00 run, repeats fall every 30 minutes up to 10:00, so 8:20 and 10:30 are
            // inactive. GetNextRunTime does not support repetition and throws. MaxRunTime
            // serializes as the ISO 8601 duration PT1H30M.
            var s = new Schedule {
                Enabled = true, ScheduleByDay = new ScheduleByDay { DaysInterval = 1 }, MaxRunTime = TimeSpan.FromMinutes(90),
                Repetition = new Repetition { Interval = TimeSpan.FromMinutes(30), Duration = TimeSpan.FromHours(2) }
            };
            s.UpdateRunTimes(D(6, 1, 8));
            Assert.False(s.IsActive(D(6, 1, 8).AddMinutes(20)));
            Assert.True(s.IsActive(D(6, 1, 8).AddMinutes(30)));
            Assert.False(s.IsActive(D(6, 1, 10).AddMinutes(30)));
            Assert.Throws<NotSupportedException>(() => s.GetNextRunTime(D(6, 1, 9)));
            Assert.Equal("every day repeat every 30 minutes for 2 hours (run max. 1 hour 30 minutes)", s.ToString());
            Assert.Equal("PT1H30M", s.XmlMaxRunTime);
        }

        [Fact]
        public void DisabledOrEmptyScheduleNeverRuns() {
            // A schedule left disabled is never active. Once enabled but without a rule, its type
            // is None, it has no next run, and its text is empty.
            var s = new Schedule { ScheduleByDay = new ScheduleByDay { DaysInterval = 1 } };
            Assert.False(s.IsActive(D(6, 1, 8)));
            Assert.Null(s.GetNextRunTime(D(6, 1, 8)));
            s.Enabled = true;
            s.ScheduleByDay = null;
            Assert.Equal(ScheduleType.None, s.ScheduleType);
            Assert.Null(s.GetNextRunTime(D(6, 1, 8)));
            Assert.Equal(string.Empty, s.ToString());
        }

        [Fact]
        public void RescheduleIgnoresMaxRunTime() {
            var s = new Schedule { ScheduleByDay = new ScheduleByDay { DaysInterval = 3 }, StartBoundary = D(6, 1, 9) };
            // The copy differs only in MaxRunTime, which makes it unequal but needs no reschedule.
            // A changed EndBoundary does need one.
            var copy = new Schedule(s) { MaxRunTime = TimeSpan.FromHours(1) };
            Assert.False(s.NeedsReschedule(copy));
            Assert.NotEqual(s, copy);
            copy.EndBoundary = D(7, 1);
            Assert.True(s.NeedsReschedule(copy));
        }
    }
}
