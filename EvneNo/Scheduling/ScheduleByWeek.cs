/*
 * Decides whether a weekly recurring schedule is active on a date and finds its next run date.
 * Weeks are aligned to the current thread culture's first day of week. Both the candidate date and
 * the run start are moved back to their week starts, and the whole-week gap between them is
 * checked against WeeksInterval. A date qualifies when its weekday is in DaysOfWeek and its week
 * is a multiple of the interval after the start week. Equality and hashing combine the interval
 * with the day list, and the copy constructor clones the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;

namespace EvneNo.Scheduling
{
    [DataContract(Namespace = "http://schemas.example")]
    public class ScheduleByWeek : ISchedule, IEquatable<ScheduleByWeek>
    {
        /// <summary>
        /// Steps back to the most recent culture week start, at midnight. With Monday first and a
        /// Wednesday date, the difference is 1-3=-2, so it goes back two days. With a Sunday date,
        /// the difference is 1 &gt; 0 and becomes -6, so it goes back to Monday.
        /// </summary>
        private static DateTime GetWeekStart(DateTime date, DayOfWeek firstDayOfWeek)
        {
            var daysDiff = (int)firstDayOfWeek - (int)date.DayOfWeek;
            if (daysDiff == 0)
            {
                return date.Date;
            }
            if (daysDiff > 0)
            {
                daysDiff -= 7;
            }
            return date.Date.AddDays(daysDiff);
        }

        /// <summary>
        /// Returns whole weeks from second's week to first's week, or null when first's week is
        /// earlier. It also outputs first's week start so callers can build later dates from it.
        /// </summary>
        private static int? GetWeeksDifference(DateTime first, DateTime second, out DateTime firstWeekStart)
        {
            DayOfWeek firstDayOfWeek = GetFirstDayOfWeek();
            firstWeekStart = GetWeekStart(first, firstDayOfWeek);
            TimeSpan difference = firstWeekStart - GetWeekStart(second, firstDayOfWeek);
            if (difference.Ticks < 0)
            {
                return null;
            }
            // Both operands are midnight week starts, so the span is a multiple of seven days and
            // the division is exact.
            return (int)(difference.TotalDays / 7);
        }

        public bool IsActive(DateTime now, DateTime startRun)
        {
            if (!daysOfWeek.Contains(now.DayOfWeek))
            {
                return false;
            }
            DateTime weekStart;
            int? weekDifference = GetWeeksDifference(now, startRun, out weekStart);
            if (weekDifference == null)
            {
                return false;
            }
            // With an interval of 2, a date four weeks after the start week is active, but one
            // three weeks after is not.
            return weekDifference.Value == 0 || (weekDifference.Value % WeeksInterval == 0);
        }

        /// <summary>
        /// Returns the earliest allowed day on or after firstDay that falls in an interval-aligned
        /// week. It returns null when no days are set, or when firstDay's week precedes startRun's
        /// week.
        /// </summary>
        public DateTime? GetNextRun(DateTime firstDay, DateTime startRun)
        {
            if (DaysOfWeek.IsEmpty())
            {
                return null;
            }
            DateTime weekStart;
            int? weekDifference = GetWeeksDifference(firstDay, startRun, out weekStart);
            if (weekDifference == null)
            {
                return null;
            }
            // With an interval of 3 and a difference of 4, the remainder is 1, so the else branch
            // jumps 2 weeks ahead to week 6.
            int remainder = weekDifference.Value % WeeksInterval;
            if (remainder == 0)
            {
                DateTime? dateInCurrentWeek = GetDateInWeek(firstDay);
                if (dateInCurrentWeek.HasValue)
                {
                    return dateInCurrentWeek;
                }
                // No allowed day is left in this aligned week, so it moves to the start of the
                // next aligned week. The scan from there finds that week's earliest allowed day.
                firstDay = weekStart.AddDays(7 * WeeksInterval);
            }
            else
            {
                firstDay = weekStart.AddDays(7 * (WeeksInterval - remainder));
            }
            return GetDateInWeek(firstDay);
        }

        /// <summary>
        /// Scans from firstAllowed's weekday to the end of the culture week and never crosses into
        /// the next week. It returns null when no allowed day remains.
        /// </summary>
        private DateTime? GetDateInWeek(DateTime firstAllowed)
        {
            DayOfWeek firstAllowedDayOfWeek = firstAllowed.DayOfWeek;
            if (DaysOfWeek.Contains(firstAllowedDayOfWeek))
            {
                return firstAllowed;
            }
            DayOfWeek firstDayOfWeek = GetFirstDayOfWeek();
            var days = EnumUtility.GetValues<DayOfWeek>();
            // Rotates the weekdays to start at the culture's first day, so Monday-first gives
            // Monday through Saturday, then Sunday.
            var orderedDays = new List<DayOfWeek>(days.Where(d => d >= firstDayOfWeek));
            orderedDays.AddRange(days.Where(d => d < firstDayOfWeek));
            foreach (var day in orderedDays.SkipWhile(d => d != firstAllowedDayOfWeek))
            {
                if (daysOfWeek.Contains(day))
                {
                    // The modulo handles Sunday's value 0 wrapping past Saturday: from Saturday
                    // (6) to Sunday gives (0-6+7)%7=1 day.
                    return firstAllowed.AddDays((day - firstAllowedDayOfWeek + 7) % 7);
                }
            }
            return null;
        }

        private static DayOfWeek GetFirstDayOfWeek()
        {
            // Week alignment follows the calling thread's culture, so changing the culture between
            // calls shifts week boundaries and the results.
            return Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
        }

        #region Fields

        private List<DayOfWeek> daysOfWeek;
        private int weeksInterval;

        #endregion Fields

        /// <summary>
        /// Indicates whether the settings for days of the week is specified.
        /// </summary>
        /// <returns>True if at least one day of the week is set; otherwise false.</returns>
        [XmlIgnore]
        public bool DaysOfWeekSpecified { get { return DaysOfWeek.Count > 0; } }

        /// <summary>
        /// Gets or sets the days of the week on which the job runs. The value is a list 
        /// of <see cref="DayOfWeek"/> values. 
        /// </summary>
        /// <returns>
        /// A list of <see cref="DayOfWeek"/> values.
        /// </returns>
        [XmlAttribute]
        [DataMember]
        public List<DayOfWeek> DaysOfWeek
        {
            get { return daysOfWeek; }
            set
            {
                // Null becomes an empty list so other members can call Contains and Count without
                // null checks.
                daysOfWeek = value ?? new List<DayOfWeek>();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the interval between weeks (every two weeks, every three weeks, and so on) 
        /// on which the job runs. If interval is two weeks, the job runs on the given day every two weeks.
        /// </summary>
        /// <returns>
        /// A positive <see cref="T:System.Int32"/> value.
        /// </returns>
        [XmlAttribute]
        [DataMember]
        public int WeeksInterval
        {
            get
            {
                return weeksInterval;
            }
            set
            {
                // Rejecting zero and negatives keeps the modulo in IsActive and GetNextRun from
                // dividing by zero.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException("value", "Weeks interval must be positive.");
                }
                weeksInterval = value;
            }
        }

        public ScheduleByWeek()
        {
            daysOfWeek = new List<DayOfWeek>();
            weeksInterval = 1;
        }

        public ScheduleByWeek(ScheduleByWeek source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // ToList gives this instance its own list, so later changes to the source's days do
            // not affect it.
            daysOfWeek = source.DaysOfWeek.ToList();
            weeksInterval = source.WeeksInterval;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            ScheduleTextBuilder builder = new ScheduleTextBuilder();
            builder.Add<DayOfWeek>(daysOfWeek);
            builder.Add("week", WeeksInterval, true);
            return builder.ToString();
        }

        #region Equality members

        public override bool Equals(object obj)
        {
            return Equals(obj as ScheduleByWeek);
        }

        public bool Equals(ScheduleByWeek other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }
            return WeeksInterval == other.WeeksInterval && DaysOfWeek.Compare(other.DaysOfWeek);
        }

        public override int GetHashCode()
        {
            return DaysOfWeek.CalculateHashCode() ^ WeeksInterval.GetHashCode();
        }

        #endregion Equality members
    }
}
