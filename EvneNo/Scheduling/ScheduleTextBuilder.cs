/*
 * Builds a schedule's display text in a StringBuilder through chained calls, each of which returns
 * the builder. Most additions call Separate first, which adds a single space unless the text is
 * empty or already ends in a space. Add(string) appends raw text without that space. Time spans
 * are spelled out in their nonzero units from days down to seconds, and counts take plural forms
 * only when they are not 1.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EvneNo.Scheduling
{
    /// <summary>
    /// Builds the human-readable text of a schedule, such as "every 2 weeks" or "every 10 minutes for 1 hour".
    /// </summary>
    public class ScheduleTextBuilder
    {
        public StringBuilder Builder { get; } = new StringBuilder();

        public ScheduleTextBuilder AddEvery(bool capitalize)
        {
            Separate();
            Builder.Append(capitalize ? "Every" : "every");
            return this;
        }

        public ScheduleTextBuilder Add(string text)
        {
            Builder.Append(text);
            return this;
        }

        public ScheduleTextBuilder Add(DateTime dateTime)
        {
            // "g" is the short date and short time pattern of the current culture.
            Builder.Append(dateTime.ToString("g"));
            return this;
        }

        public ScheduleTextBuilder Add(TimeSpan timeSpan)
        {
            var parts = new List<string>();
            AddUnit(parts, "day", timeSpan.Days);
            AddUnit(parts, "hour", timeSpan.Hours);
            AddUnit(parts, "minute", timeSpan.Minutes);
            AddUnit(parts, "second", timeSpan.Seconds);
            Separate();
            // A span of 1 hour 30 minutes gives "1 hour 30 minutes", and a zero span gives "0
            // seconds". Milliseconds are ignored.
            Builder.Append(parts.Count == 0 ? "0 seconds" : parts.Join(" "));
            return this;
        }

        /// <summary>
        /// Adds "every unit", or "every count units" for a count other than 1.
        /// </summary>
        public ScheduleTextBuilder Add(string unit, int count, bool pluralize)
        {
            // Add("week", 2, true) gives "every 2 weeks", while a count of 1 gives "every week".
            AddEvery(false);
            Builder.Append(' ');
            if (count != 1)
            {
                Builder.Append(count).Append(' ');
            }
            Builder.Append(unit);
            if (pluralize && count != 1)
            {
                Builder.Append('s');
            }
            return this;
        }

        public ScheduleTextBuilder Add<T>(IEnumerable<T> items)
        {
            Separate();
            items.Join(", ", Builder);
            return this;
        }

        public override string ToString()
        {
            return Builder.ToString();
        }

        private void Separate()
        {
            // A check on the last character keeps repeated additions from doubling spaces.
            if (Builder.Length > 0 && Builder[Builder.Length - 1] != ' ')
            {
                Builder.Append(' ');
            }
        }

        private static void AddUnit(List<string> parts, string unit, int count)
        {
            if (count != 0)
            {
                parts.Add(count + " " + unit + (count == 1 ? string.Empty : "s"));
            }
        }
    }
}
