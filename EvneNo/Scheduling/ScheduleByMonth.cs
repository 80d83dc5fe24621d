/*
 * Monthly rule that matches listed days of the month, or a weekday rule held in DayOfWeek, within
 * an optional set of months. IsActive tests one moment, and GetNextRun moves forward month by
 * month from a starting day until a day matches. Empty lists mean no restriction, and a weekday
 * rule takes precedence over listed days. The text methods sort both lists in place as they format
 * them.
 */
using EvneNo.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace EvneNo.Scheduling
{
    [DataContract(Namespace = "http://schemas.example")]
    public class ScheduleByMonth : ISchedule, IEquatable<ScheduleByMonth>
    {
        /// <summary>
        /// Never null: the constructor and the setters substitute empty lists, so the ...Specified
        /// checks can read Count directly.
        /// </summary>
        private List<int> daysOfMonth;
        private List<Month> months;

        /// <summary>
        /// Example: DaysOfMonth {15, LastDay} in a 30-day month matches the 15th and the 30th. When
        /// Months is set, any other month fails the first check.
        /// </summary>
        public bool IsActive(DateTime now, DateTime startRun)
        {
            if (MonthsSpecified && !months.Contains((Month)now.Month)) { return false; }

            if (DayOfWeekSpecified)
            {
                return DayOfWeek.IsActive(now);
            }

            if (!DaysOfMonthSpecified) { return true; }
            if (daysOfMonth.Contains(now.Day)) { return true; }
            return DateTime.DaysInMonth(now.Year, now.Month) == now.Day && daysOfMonth.Contains((int)SpecialDay.LastDay);
        }

        /// <summary>
        /// Moves firstDay into an allowed month, then to the next matching day in it. If the
        /// current month has none, the following allowed months are tried, up to 48 of them (at
        /// least four years, so a 29 February is reached), before returning null.
        /// </summary>
        public DateTime? GetNextRun(DateTime firstDay, DateTime startRun)
        {
            UpdateWithMonths(ref firstDay);

            // Both lambdas reassign the captured firstDay. setDay keeps the time when the day is
            // unchanged and otherwise builds a midnight date. switchToAnotherMonth moves to the
            // 1st of the next month so the next search starts at the month's beginning.
            Action<int> setDay = day =>
            {
                if (firstDay.Day == day) { return; }
                firstDay = new DateTime(firstDay.Year, firstDay.Month, day);
            };

            Action switchToAnotherMonth = () =>
            {
                DateTime nextMonth = firstDay.AddMonths(1);
                firstDay = new DateTime(nextMonth.Year, nextMonth.Month, 1);
            };

            if (DayOfWeekSpecified)
            {
                int? nextDay = DayOfWeek.GetNextDayInMonth(firstDay);
                for (int i = 0; nextDay == null && i < 48; i++)
                {
                    switchToAnotherMonth();
                    UpdateWithMonths(ref firstDay);
                    nextDay = DayOfWeek.GetNextDayInMonth(firstDay);
                }
                if (nextDay == null) { return null; }
                setDay(nextDay.Value);
                return firstDay;
            }

            // No listed days means every day matches, so the month-adjusted firstDay is returned
            // as is.
            if (!DaysOfMonthSpecified) { return firstDay; }

            var day = GetNextDayInMonth(firstDay);
            for (int i = 0; day == null && i < 48; i++)
            {
                switchToAnotherMonth();
                UpdateWithMonths(ref firstDay);
                day = GetNextDayInMonth(firstDay);
            }
            if (day == null) { return null; }
            setDay(day.Value);
            return firstDay;
        }

        /// <summary>
        /// Leaves firstDay alone if its month is allowed. Otherwise it jumps to the 1st of the next
        /// allowed month, wrapping to the first allowed month of the next year. Example: Months
        /// {March, September} and a firstDay in October give March 1st of the next year.
        /// </summary>
        private void UpdateWithMonths(ref DateTime firstDay)
        {
            if (!MonthsSpecified) { return; }
            int month = firstDay.Month;
            if (months.Contains((Month)month)) { return; }

            int? nextMonth = null;

            var sortedMonths = months.Cast<int>().ToList();
            sortedMonths.Sort();

            foreach (var item in sortedMonths)
            {
                if (item > month)
                {
                    nextMonth = item;
                    break;
                }
            }

            if (nextMonth == null)
            {
                nextMonth = sortedMonths.First();
                firstDay = new DateTime(firstDay.Year + 1, nextMonth.Value, 1);
                return;
            }
            firstDay = new DateTime(firstDay.Year, nextMonth.Value, 1);
        }

        /// <summary>
        /// Scans the listed days in ascending order; any value beyond this month's length, which
        /// includes every value above 31, ends the scan. Example: days {5, 31}, a 30-day month and
        /// firstDay the 10th: 5 is too early and 31 stops the scan, so the result is null unless
        /// LastDay is listed, which yields 30.
        /// </summary>
        private int? GetNextDayInMonth(DateTime firstDay)
        {
            int daysInMonth = DateTime.DaysInMonth(firstDay.Year, firstDay.Month);
            int firstDayValue = firstDay.Day;

            foreach (var day in daysOfMonth.OrderBy(d => d))
            {
                if (day > daysInMonth) { break; }
                if (day >= firstDayValue) { return day; }
            }

            if (daysOfMonth.Contains((int)SpecialDay.LastDay))
            {
                // firstDay never passes the month's length, so a listed LastDay always yields the
                // last day here.
                if (daysInMonth >= firstDayValue) { return daysInMonth; }
            }
            return null;
        }

        public ScheduleByMonth()
        {
            daysOfMonth = new List<int>();
            months = new List<Month>();
        }

        /// <summary>
        /// ToList gives the copy its own lists, and the weekday rule is rebuilt from its number and
        /// day rather than shared.
        /// </summary>
        public ScheduleByMonth(ScheduleByMonth source)
        {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }

            daysOfMonth = source.DaysOfMonth.ToList();
            months = source.Months.ToList();

            if (source.DayOfWeekSpecified)
            {
                DayOfWeek = new DayOfWeekInMonth(source.DayOfWeek.Number, source.DayOfWeek.Day);
            }
        }

        [XmlIgnore]
        public bool DaysOfMonthSpecified
        {
            get { return DaysOfMonth.Count > 0; }
        }

        [XmlIgnore]
        public bool MonthsSpecified
        {
            get { return Months.Count > 0; }
        }

        [XmlIgnore]
        public bool DayOfWeekSpecified
        {
            get { return DayOfWeek != null; }
        }

        [XmlAttribute]
        [DataMember]
        public List<int> DaysOfMonth
        {
            get
            {
                return daysOfMonth;
            }
            set
            {
                daysOfMonth = value ?? new List<int>();
            }
        }

        /// <summary>
        /// Left out of data contract output when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DayOfWeekInMonth DayOfWeek
        {
            get;
            set;
        }

        [XmlAttribute]
        [DataMember]
        public List<Month> Months
        {
            get
            {
                return months;
            }
            set
            {
                months = value ?? new List<Month>();
            }
        }

        /// <summary>
        /// Sorts DaysOfMonth in place and splits it into runs of consecutive days. Runs of three or
        /// more are written as a range and shorter ones day by day, and values above 31 are named
        /// as special days at the end. Example: {1, 2, 3, 5, 6, 10} forms the runs 1–3, 5–6 and 10,
        /// and only the first becomes a range. A weekday rule replaces all of this unless
        /// includeDayOfWeek is false.
        /// </summary>
        public string DaysToString(bool includeDayOfWeek = true)
        {
            if (includeDayOfWeek && DayOfWeekSpecified)
            {
                return DayOfWeek.ToString();
            }

            DaysOfMonth.Sort();
            Queue<List<int>> days = new Queue<List<int>>();
            var specialDays = new List<SpecialDay>();

            // Starting prev at -1 makes any first day from 1 upward open a new run.
            int prev = -1;
            List<int> currentItem = null;
            foreach (var day in daysOfMonth)
            {
                if (day > 31)
                {
                    specialDays.Add((SpecialDay)day);
                    continue;
                }

                if (day - prev > 1)
                {
                    currentItem = new List<int>();
                    days.Enqueue(currentItem);
                }
                currentItem.Add(day);
                prev = day;
            }

            StringBuilder sb = new StringBuilder();
            var skipper = new FirstActionSkipper();
            if (days.Count > 0)
            {
                do
                {
                    skipper.Action(() => sb.Append(", "));

                    currentItem = days.Dequeue();
                    if (currentItem.Count > 2)
                    {
                        sb.AppendFormat("{0} - {1}", currentItem[0], currentItem[currentItem.Count - 1]);
                    }
                    else
                    {
                        currentItem.Join(", ", sb);
                    }
                } while (days.Count > 0);

                // Separates the numbered days from the special day names that follow.
                if (specialDays.Count > 0) { sb.Append(", "); }
            }

            if (specialDays.Count > 0)
            {
                specialDays.Join(", ", sb, day => EnumUtility.GetNameFromValue(day, false));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sorts Months in place before joining them.
        /// </summary>
        public string MonthsToString()
        {
            if (Months.IsEmpty()) { return string.Empty; }

            Months.Sort();
            return Months.Join(", ");
        }

        /// <summary>
        /// Empty parts fall back to "every day" and "every month".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("on ");

            string days = DaysToString();
            sb.Append(StringUtility.IsNullOrEmpty(days) ? "every day" : days);
            sb.Append(" of ");

            string months = MonthsToString();
            sb.Append(StringUtility.IsNullOrEmpty(months) ? "every month" : months);

            return sb.ToString();
        }

        #region Equals and Hash

        public override bool Equals(object obj)
        {
            return Equals(obj as ScheduleByMonth);
        }

        /// <summary>
        /// The weekday rule matches only when both sides lack one, or both have one and they are
        /// equal.
        /// </summary>
        public bool Equals(ScheduleByMonth other)
        {
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }

            return daysOfMonth.Compare(other.daysOfMonth) &&
                months.Compare(other.months) &&
                ((!other.DayOfWeekSpecified && !DayOfWeekSpecified) || (other.DayOfWeekSpecified && DayOfWeekSpecified && other.DayOfWeek.Equals(DayOfWeek)));
        }

        /// <summary>
        /// XOR of both lists' hashes, plus the weekday rule's hash when one is set, covering the
        /// fields Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = daysOfMonth.CalculateHashCode() ^ months.CalculateHashCode();
            if (DayOfWeekSpecified) { hash ^= DayOfWeek.GetHashCode(); }
            return hash;
        }

        #endregion
    }
}
