/*
 * Daily rule that matches every DaysInterval days counted from an anchor date, or runs once when
 * DaysInterval is 0. Only dates matter for the counting; times of day are ignored.
 */
using EvneNo.Serialization;
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.Scheduling
{
    [DataContract(Namespace = "http://schemas.example")]
    public class ScheduleByDay : ISchedule, IEquatable<ScheduleByDay>
    {
        public const int RunOnceInterval = 0;

        private int daysInterval;

        /// <summary>
        /// Whole days between the two dates, or null when first is the earlier one.
        /// </summary>
        private static int? GetDaysDifference(DateTime first, DateTime second)
        {
            var timeSpan = first.Date - second.Date;
            if (timeSpan.Ticks < 0) { return null; }

            return (int)Math.Floor(timeSpan.TotalDays);
        }

        /// <summary>
        /// Example: anchor on day 1 and interval 3 make days 1, 4 and 7 active, but not day 5. A
        /// run-once rule is always active, leaving Schedule's run history to stop it.
        /// </summary>
        public bool IsActive(DateTime now, DateTime startRun)
        {
            if (IsRunOnce) { return true; }

            var difference = GetDaysDifference(now, startRun);
            if (!difference.HasValue) { return false; }

            return difference.Value == 0 || difference.Value % DaysInterval == 0;
        }

        /// <summary>
        /// Example: interval 3 and a firstDay 7 days after startRun give remainder 1, so 2 days are
        /// added, landing 9 days after the anchor at firstDay's time. Returns null if firstDay is
        /// before startRun.
        /// </summary>
        public DateTime? GetNextRun(DateTime firstDay, DateTime startRun)
        {
            if (IsRunOnce) { return firstDay; }

            int? difference = GetDaysDifference(firstDay, startRun);
            if (!difference.HasValue) { return null; }

            int remainder = difference.Value % DaysInterval;
            if (remainder == 0) { return firstDay; }

            return firstDay.AddDays(DaysInterval - remainder);
        }

        public ScheduleByDay()
        {
        }

        public ScheduleByDay(ScheduleByDay source)
        {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }
            daysInterval = source.DaysInterval;
        }

        [XmlAttribute]
        [DataMember]
        public int DaysInterval
        {
            get
            {
                return daysInterval;
            }
            set
            {
                // Negative values are rejected. Zero is allowed and means run once, and both
                // methods return early in that case, so the modulo is only reached with a positive
                // interval.
                if (value < 0) { throw new ArgumentOutOfRangeException(nameof(value), "Days interval cannot be negative."); }
                daysInterval = value;
            }
        }

        [XmlIgnore]
        public bool IsRunOnce
        {
            get { return DaysInterval == RunOnceInterval; }
        }

        public override string ToString()
        {
            if (DaysInterval == RunOnceInterval)
            {
                return "once";
            }

            ScheduleTextBuilder builder = new ScheduleTextBuilder();
            builder.Add("day", DaysInterval, pluralize: true);

            return builder.ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScheduleByDay);
        }

        public bool Equals(ScheduleByDay other)
        {
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            return DaysInterval == other.DaysInterval;
        }

        public override int GetHashCode()
        {
            return DaysInterval.GetHashCode();
        }
    }
}
