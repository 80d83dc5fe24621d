/*
 * Describes a repeating trigger as an interval plus an optional duration, with a flag for stopping
 * when the duration ends. The typed TimeSpan properties are marked XmlIgnore, so XmlSerializer
 * sees them only through the string properties XmlInterval and XmlDuration. These convert the
 * values to and from xs:duration text. Equality and hashing use Interval and Duration, and
 * ToString renders the same two values as readable text.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace EvneNo.Scheduling
{
    public class Repetition : IEquatable<Repetition>
    {
        /// <summary>
        /// XmlConvert writes and parses ISO 8601 duration text, so an interval of 90 minutes is
        /// written as PT1H30M.
        /// </summary>
        [XmlAttribute("Interval")]
        public string XmlInterval
        {
            get { return XmlConvert.ToString(this.Interval); }
            set { this.Interval = XmlConvert.ToTimeSpan(value); }
        }

        [XmlAttribute("Duration")]
        public String XmlDuration
        {
            get { return this.Duration == null ? null : XmlConvert.ToString(this.Duration.Value); }
            // A missing or empty attribute leaves Duration null, meaning no limit; the getter
            // returns null in that case, so no Duration attribute is written.
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    this.Duration = null;
                    return;
                }
                this.Duration = XmlConvert.ToTimeSpan(value);
            }
        }

        #region IEquatable<Repetition>

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Repetition);
        }

        /// <summary>
        /// StopAtDurationEnd takes no part, so two repetitions that differ only in that flag
        /// compare equal; Duration compares as a nullable, so two nulls are equal.
        /// </summary>
        public bool Equals(Repetition other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (!this.Interval.Equals(other.Interval))
            {
                return false;
            }

            return this.Duration.Equals(other.Duration);
        }

        public override int GetHashCode()
        {
            return this.Interval.GetHashCode() ^
                   this.Duration.GetHashCode();
        }

        #endregion

        /// <summary>
        /// XmlSerializer checks a property named after another with the suffix Specified to decide
        /// whether to write that one, so StopAtDurationEnd is emitted only when true.
        /// </summary>
        [XmlIgnore]
        public Boolean StopAtDurationEndSpecified
        {
            get { return this.StopAtDurationEnd; }
        }

        #region Ctors

        public Repetition()
        {
        }

        public Repetition(Repetition obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            this.Interval = obj.Interval;
            this.Duration = obj.Duration;
            this.StopAtDurationEnd = obj.StopAtDurationEnd;
        }

        #endregion

        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        /// <value>The interval.</value>
        [XmlIgnore]
        public TimeSpan Interval { get; set; }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        [XmlIgnore]
        public TimeSpan? Duration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [stop at duration end].
        /// </summary>
        /// <value>
        /// <c>true</c> if [stop at duration end]; otherwise, <c>false</c>.
        /// </value>
        [XmlAttribute]
        public bool StopAtDurationEnd { get; set; }

        /// <summary>
        /// The text is AddEvery, then the interval, then either " for" and the duration or "
        /// indefinitely" when Duration is null.
        /// </summary>
        public override string ToString()
        {
            var builder = new ScheduleTextBuilder();
            builder.AddEvery(false);
            builder.Add(this.Interval);
            if (this.Duration != null)
            {
                builder.Add(" for");
                builder.Add(this.Duration.Value);
            }
            else
            {
                builder.Add(" indefinitely");
            }
            return builder.ToString();
        }
    }
}
