/*
 * Describes a monthly recurrence of the form "Nth weekday of the month" and answers two questions
 * about it: whether a given date is such a day, and which day of a month is the next match from a
 * starting date. Both questions rely on GetRange, which maps Number to an inclusive window of
 * day-of-month numbers. For First to Fourth the window is a fixed seven-day block, and for Last it
 * is a single computed day. Instances compare by value on Number and Day, and carry both XML and
 * data-contract attributes for serialization.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Globalization;

namespace EvneNo.Scheduling
{
    [DataContract(Namespace = "http://www.vendor.example")]
    public class DayOfWeekInMonth : IEquatable<DayOfWeekInMonth>
    {
        public DayOfWeekInMonth()
        {
        }

        public DayOfWeekInMonth(DayOfWeekNumber number, DayOfWeek day)
        {
            this.Number = number;
            this.Day = day;
        }

        /// <summary>
        /// which occurrence of the weekday in the month ("first Monday of the month" - <see cref="DayOfWeekNumber.First"/>, "last Tuesday of the month" - <see cref="DayOfWeekNumber.Last"/>)
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public DayOfWeekNumber Number { get; set; }

        /// <summary>
        /// week day ("first Monday of the month" - <see cref="DayOfWeek.Monday"/>, "last Tuesday of the month" - <see cref="DayOfWeek.Tuesday"/>
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public DayOfWeek Day { get; set; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DayOfWeekInMonth);
        }

        /// <summary>
        /// XOR of the two enum hashes, so equal instances get equal hashes because Equals compares
        /// the same two fields.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Number.GetHashCode() ^
                   this.Day.GetHashCode();
        }

        public bool Equals(DayOfWeekInMonth other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.Number == other.Number &&
                   this.Day == other.Day;
        }

        /// <summary>
        /// Number's enum name is lowercased but Day is not, so First with Monday prints as "first
        /// Monday".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} {1}", this.Number.ToString().ToLower(), this.Day);
        }

        /// <summary>
        /// A date matches only if its weekday is Day and its day-of-month lies in the window
        /// GetRange computes for that date's month; the weekday test runs first, so GetRange is
        /// skipped for most dates.
        /// </summary>
        public Boolean IsActive(DateTime now)
        {
            if (now.DayOfWeek != this.Day)
            {
                return false;
            }

            var range = this.GetRange(now);
            var day = now.Day;
            return day >= range.First && day <= range.Second;
        }

        /// <summary>
        /// A given weekday falls exactly once in each seven-day block, so block N holds its Nth
        /// occurrence.
        /// </summary>
        private Pair<int, int> GetRange(DateTime dateTime)
        {
            switch (this.Number)
            {
                case DayOfWeekNumber.First:
                    return new Pair<int, int>(1, 7);

                case DayOfWeekNumber.Second:
                    return new Pair<int, int>(8, 14);

                case DayOfWeekNumber.Third:
                    return new Pair<int, int>(15, 21);

                case DayOfWeekNumber.Fourth:
                    return new Pair<int, int>(22, 28);

                case DayOfWeekNumber.Last:
                    // For Last, step back from the month's final day to the nearest Day. Example:
                    // a 31-day month ending on Wednesday (3) with Day Friday (5) gives distance
                    // -2, wrapped to 5, so the last Friday is the 26th.
                    var lastDayInMonth = new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));
                    var distance = (int)lastDayInMonth.DayOfWeek - (int)this.Day;
                    if (distance < 0)
                    {
                        distance += 7;
                    }
                    var lastOccurrence = lastDayInMonth.Day - distance;
                    return new Pair<int, int>(lastOccurrence, lastOccurrence);

                // Any Number outside the five handled values throws, from IsActive and
                // GetNextDayInMonth alike.
                default:
                    throw new ApplicationException();
            }
        }

        /// <summary>
        /// Returns the day-of-month of the first Day on or after firstDay inside the window, or
        /// null when none is left. Example: Second Monday from the 3rd, a Thursday: the start moves
        /// to the 8th, a Tuesday, distance 1 - 2 wraps to 6, giving the 14th, still within 8 to 14.
        /// </summary>
        public Int32? GetNextDayInMonth(DateTime firstDay)
        {
            var day = firstDay.Day;

            var range = this.GetRange(firstDay);
            if (day > range.Second)
            {
                return null;
            }

            DayOfWeek firstDayOfWeek;
            if (day < range.First)
            {
                day = range.First;
                // The weekday must be recomputed because counting now starts from a different date
                // than firstDay.
                firstDayOfWeek = new DateTime(firstDay.Year, firstDay.Month, day).DayOfWeek;
            }
            else
            {
                firstDayOfWeek = firstDay.DayOfWeek;
            }

            if (firstDayOfWeek == this.Day)
            {
                return day;
            }

            var distance = (int)this.Day - (int)firstDayOfWeek;
            if (distance < 0)
            {
                distance += 7;
            }

            day += distance;
            // Starting late in a block can push the match past the window's end, which yields null
            // rather than a day in the next block.
            return day <= range.Second ? day : (Int32?)null;
        }
    }
}
