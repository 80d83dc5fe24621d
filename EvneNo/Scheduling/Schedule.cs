/*
 * Holds one job's schedule: optional start and end boundaries, a day, week or month rule in
 * CurrentSchedule, an optional Repetition, and the run history in StartRun and LastRun. GetState
 * and IsActive decide whether a run is due at a given moment. GetNextRunTime predicts the next
 * scheduled run, and UpdateRunTimes records a run so that later checks see it. ScheduleType is
 * kept in step with the assigned rule, and XML serialization goes through the three typed rule
 * properties instead of CurrentSchedule. Equality covers the configuration only, never Enabled or
 * the run times.
 */
using EvneNo.Serialization;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace EvneNo.Scheduling
{
    /// <summary>
    /// The KnownType entries let the data contract serializer read CurrentSchedule, declared as
    /// ISchedule, back as any of the three rule classes.
    /// </summary>
    [XmlType(TypeName = "BaseSchedule")]
    [DataContract(Namespace = "http://schemas.example")]
    [KnownType(typeof(ScheduleByDay))]
    [KnownType(typeof(ScheduleByWeek))]
    [KnownType(typeof(ScheduleByMonth))]
    public class Schedule : IEquatable<Schedule>
    {
        /// <summary>
        /// Written by the CurrentSchedule setter and by SetCurrentSchedule, and both of them also
        /// set ScheduleType.
        /// </summary>
        private ISchedule currentSchedule;

        /// <summary>
        /// XML form of MaxRunTime as an XmlConvert duration string, such as PT1H30M for 90 minutes;
        /// null or empty input clears MaxRunTime.
        /// </summary>
        [XmlAttribute("MaxRunTime")]
        public string XmlMaxRunTime
        {
            get
            {
                if (!MaxRunTime.HasValue) { return null; }
                return XmlConvert.ToString(MaxRunTime.Value);
            }
            set
            {
                if (StringUtility.IsNullOrEmpty(value))
                {
                    MaxRunTime = null;
                    return;
                }
                MaxRunTime = XmlConvert.ToTimeSpan(value);
            }
        }

        private DateTime? GetStartBoundaryAsLocal()
        {
            return ConversionHelper.ToLocalTime(StartBoundary);
        }

        private DateTime? GetEndBoundaryAsLocal()
        {
            return ConversionHelper.ToLocalTime(EndBoundary);
        }

        /// <summary>
        /// True when now lies inside the boundaries; start receives the local start boundary for
        /// the caller to reuse. Date and time of day are checked separately. With a 09:00 start, a
        /// moment at 08:00 on any later day still counts as outside, and the same holds past the
        /// end boundary's time of day.
        /// </summary>
        protected bool IsBoundaryActive(ref DateTime now, out DateTime? start)
        {
            start = GetStartBoundaryAsLocal();
            if (start.HasValue)
            {
                if (now.Date < start.Value.Date || now.TimeOfDay < start.Value.TimeOfDay) { return false; }
            }

            DateTime? end = GetEndBoundaryAsLocal();
            if (end.HasValue)
            {
                if (now.Date > end.Value.Date || now.TimeOfDay > end.Value.TimeOfDay) { return false; }
            }
            return true;
        }

        public string Serialize()
        {
            return Serializer.Serialize(this, Encoding.UTF8);
        }

        /// <summary>
        /// Enabled and the run-time properties below have neither DataMember nor XML output, so
        /// neither serializer stores them.
        /// </summary>
        [XmlIgnore]
        [DebugLog]
        public bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// Moment at which UpdateRunTimes evaluates GetState, to tell a fresh scheduled run from a
        /// repeat.
        /// </summary>
        [XmlIgnore]
        [DebugLog]
        public DateTime ScheduleTime
        {
            get;
            set;
        }

        /// <summary>
        /// Start of the current run series: set on the first recorded run and again whenever a
        /// scheduled occurrence starts. Repetition duration and interval count from it.
        /// </summary>
        [XmlIgnore]
        [DebugLog]
        public DateTime? StartRun
        {
            get;
            set;
        }

        /// <summary>
        /// Most recent recorded run; GetState and GetNextRunTime compare its date with now to allow
        /// at most one scheduled run per day.
        /// </summary>
        [XmlIgnore]
        [DebugLog]
        public DateTime? LastRun
        {
            get;
            set;
        }

        /// <summary>
        /// A scheduled occurrence wins; otherwise only a repetition can make the schedule active. A
        /// run-once schedule that has succeeded, or has never started, gets no repetitions.
        /// </summary>
        public bool IsActive(DateTime now)
        {
            ActiveState state = GetState(ref now);
            if (state == ActiveState.Disabled) { return false; }
            if (state == ActiveState.Active) { return true; }

            if (IsRunOnce)
            {
                if (IsSuccessful() || !StartRun.HasValue) { return false; }
            }
            return IsRepetitionActive(now);
        }

        /// <summary>
        /// Duration limits how long after StartRun repeats continue, and Interval is measured from
        /// LastRun, or from StartRun before any. Example: StartRun 08:00, LastRun 09:00, Interval
        /// 30 minutes: at 09:20 the gap is 20 minutes, so false; at 09:30 true.
        /// </summary>
        protected bool IsRepetitionActive(DateTime now)
        {
            if (Repetition == null) { return false; }
            if (!StartRun.HasValue) { return false; }

            if (Repetition.Duration != null)
            {
                var difference = now - StartRun;
                if (difference > Repetition.Duration) { return false; }
            }

            DateTime runBase = LastRun ?? StartRun.Value;
            return now - runBase >= Repetition.Interval;
        }

        /// <summary>
        /// The base result treats every run as successful; an override returning false keeps a
        /// started run-once schedule from counting as completed.
        /// </summary>
        protected virtual bool IsSuccessful()
        {
            return true;
        }

        private bool IsCompletedRunOnce()
        {
            return IsRunOnce && StartRun.HasValue && IsSuccessful();
        }

        /// <summary>
        /// Disabled means switched off, no rule or outside the boundaries, and even repetitions
        /// stop; Inactive still lets IsActive try a repetition.
        /// </summary>
        protected enum ActiveState
        {
            Inactive = 0,
            Active = 1,
            Disabled
        }

        /// <summary>
        /// Checks run in order: switched off, no rule or outside boundaries, finished run-once,
        /// already run today, then the rule itself. The rule is anchored on the start boundary,
        /// else StartRun, else now, so a daily rule with interval 2 counts days from that anchor.
        /// </summary>
        protected ActiveState GetState(ref DateTime now)
        {
            if (!Enabled || ScheduleType == ScheduleType.None || !IsBoundaryActive(ref now, out var start))
            {
                return ActiveState.Disabled;
            }
            start ??= StartRun ?? now;

            if (IsCompletedRunOnce()) { return ActiveState.Inactive; }

            if (LastRun.HasValue && LastRun.Value.Date == now.Date) { return ActiveState.Inactive; }

            if (!CurrentSchedule.IsActive(now, start.Value))
            {
                return ActiveState.Inactive;
            }
            return ActiveState.Active;
        }

        /// <summary>
        /// Repetition timing is not predicted here, so any schedule with a Repetition throws
        /// NotSupportedException. Null means no further run: disabled, no schedule type, a finished
        /// run-once, no match from the schedule, or a match past the end boundary's date.
        /// </summary>
        public DateTime? GetNextRunTime(DateTime now)
        {
            if (Repetition != null)
                throw new NotSupportedException();

            if (!Enabled || ScheduleType == ScheduleType.None)
            {
                return null;
            }

            if (IsCompletedRunOnce()) { return null; }

            // A run already happened today, so the search starts at the next midnight.
            if (LastRun.HasValue && LastRun.Value.Date == now.Date)
            {
                now = now.AddDays(1).Date;
            }

            DateTime? start = GetStartBoundaryAsLocal();
            DateTime? first = null;
            DateTime baseDateTime;

            // Before the start date, the start boundary itself comes first; on or after it, an
            // earlier time of day moves first to today's start time. Example: start 09:00 and now
            // 07:30 give first as today at 09:00.
            if (start.HasValue)   // start boundary
            {
                if (now.Date < start.Value.Date) { first = start; }
                else if (now.TimeOfDay < start.Value.TimeOfDay) { first = now.Date.Add(start.Value.TimeOfDay); }
                // The rule is anchored on the start boundary, matching GetState.
                baseDateTime = start.Value;
            }
            else { baseDateTime = StartRun ?? now; }

            first ??= now;

            DateTime? end = GetEndBoundaryAsLocal();
            if (end.HasValue)  // end boundary
            {
                // At or past the end boundary's time of day, first moves to the next day at the
                // start time, or to midnight. Example: end 17:00, now 18:00 and start 09:00 give
                // tomorrow at 09:00.
                if (first.Value.TimeOfDay >= end.Value.TimeOfDay)
                {
                    first = first.Value.AddDays(1).Date;
                    if (start.HasValue)
                        first = first.Value.Add(start.Value.TimeOfDay);
                }
            }

            DateTime? nextRun = CurrentSchedule.GetNextRun(first.Value, baseDateTime);
            if (!nextRun.HasValue || (end.HasValue && nextRun.Value.Date > end.Value.Date)) { return null; }

            var nextRunValue = nextRun.Value;
            if (nextRunValue == first.Value) { return nextRun; }

            // When the rule returns a later moment, the time is rebuilt: the same day keeps
            // first's time, and another day takes the start boundary's time, or midnight without
            // one.
            var nextRunDate = nextRunValue.Date;
            if (first.Value.Date == nextRunDate)  // it is today
            {
                nextRun = nextRunDate.Add(first.Value.TimeOfDay);
            }
            else
            {
                nextRun = start.HasValue ? nextRunDate.Add(start.Value.TimeOfDay) : nextRunDate;
            }

            return nextRun;
        }

        /// <summary>
        /// Call after each run. StartRun is reset only if ScheduleTime falls on a scheduled
        /// occurrence, so repeats within a series keep their StartRun. GetState must read the
        /// previous LastRun, so LastRun is written last; writing it first would make the same-day
        /// check return Inactive.
        /// </summary>
        public void UpdateRunTimes(DateTime now)
        {
            if (!StartRun.HasValue)
            {
                StartRun = now;
            }
            else
            {
                DateTime scheduleTime = ScheduleTime;
                if (GetState(ref scheduleTime) == ActiveState.Active)
                {
                    StartRun = now;
                }
            }

            LastRun = now;
        }

        #region Serialization Helpers

        /// <summary>
        /// XmlSerializer reads each matching ...Specified property to decide whether to write that
        /// member, so unset boundaries and an unset maximum run time are left out.
        /// </summary>
        [XmlIgnore]
        public bool StartBoundarySpecified
        {
            get { return StartBoundary.HasValue; }
        }

        [XmlIgnore]
        public bool EndBoundarySpecified
        {
            get { return EndBoundary.HasValue; }
        }

        /// <summary>
        /// Both random-start offsets are written together whenever either one is nonzero.
        /// </summary>
        [XmlIgnore]
        public bool AfterStartMinutesBaseSpecified
        {
            get { return IsRandomStart; }
        }

        [XmlIgnore]
        public bool BeforeStartMinutesBaseSpecified
        {
            get { return IsRandomStart; }
        }

        [XmlIgnore]
        public bool MaxRunTimeSpecified
        {
            get { return MaxRunTime.HasValue; }
        }

        #endregion

        #region Constructor

        public Schedule()
        {
        }

        /// <summary>
        /// Copies configuration only: Enabled, ScheduleTime and the run times keep their defaults.
        /// The rule object is shared by reference, and assigning it sets ScheduleType, while
        /// Repetition gets its own copy.
        /// </summary>
        public Schedule(Schedule obj)
        {
            if (obj == null) { throw new ArgumentNullException(nameof(obj)); }

            StartBoundary = obj.StartBoundary;
            EndBoundary = obj.EndBoundary;
            AfterStartMinutesBase = obj.AfterStartMinutesBase;
            BeforeStartMinutesBase = obj.BeforeStartMinutesBase;
            MaxRunTime = obj.MaxRunTime;

            if (obj.CurrentSchedule != null)
            {
                CurrentSchedule = obj.CurrentSchedule;
            }

            if (obj.Repetition != null)
            {
                Repetition = new Repetition(obj.Repetition);
            }
        }

        #endregion

        [DataMember]
        [DebugLog]
        public DateTime? StartBoundary
        {
            get;
            set;
        }

        [DataMember]
        [DebugLog]
        public DateTime? EndBoundary
        {
            get;
            set;
        }

        [DataMember]
        [DebugLog]
        public ushort AfterStartMinutesBase
        {
            get;
            set;
        }

        [DataMember]
        [DebugLog]
        public ushort BeforeStartMinutesBase
        {
            get;
            set;
        }

        [DataMember]
        [XmlIgnore]
        [DebugLog]
        public TimeSpan? MaxRunTime
        {
            get;
            set;
        }

        #region Schedulers

        /// <summary>
        /// Each of the three typed views returns null unless CurrentSchedule is that type. Setting
        /// one replaces the rule and ScheduleType, and setting null clears both, whichever view is
        /// used.
        /// </summary>
        public ScheduleByDay ScheduleByDay
        {
            get
            {
                return CurrentSchedule as ScheduleByDay;
            }
            set
            {
                SetCurrentSchedule(value, ScheduleType.Daily);
            }
        }

        public ScheduleByWeek ScheduleByWeek
        {
            get
            {
                return CurrentSchedule as ScheduleByWeek;
            }
            set
            {
                SetCurrentSchedule(value, ScheduleType.Weekly);
            }
        }

        public ScheduleByMonth ScheduleByMonth
        {
            get
            {
                return CurrentSchedule as ScheduleByMonth;
            }
            set
            {
                SetCurrentSchedule(value, ScheduleType.Monthly);
            }
        }

        [DataMember]
        [XmlIgnore]
        [DebugLog]
        public ISchedule CurrentSchedule
        {
            get
            {
                return currentSchedule;
            }
            // Null clears the rule. The three known types go through the typed setters so that
            // ScheduleType is set, and any other ISchedule throws ApplicationException.
            set
            {
                if (value == null)
                {
                    currentSchedule = null;
                    ScheduleType = ScheduleType.None;
                    return;
                }

                if (value is ScheduleByDay day)
                {
                    ScheduleByDay = day;
                    return;
                }

                if (value is ScheduleByMonth month)
                {
                    ScheduleByMonth = month;
                    return;
                }

                if (!(value is ScheduleByWeek week))
                    throw new ApplicationException();

                ScheduleByWeek = week;
            }
        }

        #endregion

        /// <summary>
        /// True when either start offset is nonzero; it also drives both offsets' XML ...Specified
        /// flags.
        /// </summary>
        [XmlIgnore]
        public bool IsRandomStart
        {
            get
            {
                return AfterStartMinutesBase != 0 || BeforeStartMinutesBase != 0;
            }
        }

        /// <summary>
        /// Derived from the assigned rule and None when there is none; GetState, GetNextRunTime and
        /// ToString then return early.
        /// </summary>
        [XmlIgnore]
        [DebugLog]
        public ScheduleType ScheduleType
        {
            get;
            private set;
        }

        [DataMember]
        [DebugLog]
        public Repetition Repetition
        {
            get;
            set;
        }

        /// <summary>
        /// Empty when there is no rule; otherwise the rule's text, followed by the repetition and
        /// the maximum run time when present.
        /// </summary>
        public override string ToString()
        {
            if (ScheduleType == ScheduleType.None)
            {
                return string.Empty;
            }

            ScheduleTextBuilder builder = new ScheduleTextBuilder();

            StringBuilder sb = builder.Builder;
            sb.Append(ScheduleToString());

            if (Repetition != null)
            {
                sb.Append(" repeat ");
                sb.Append(Repetition);
            }

            if (MaxRunTime.HasValue)
            {
                sb.Append(" (run max.");
                builder.Add(MaxRunTime.Value);
                sb.Append(")");
            }

            return sb.ToString();
        }

        private void SetCurrentSchedule(ISchedule schedule, ScheduleType type)
        {
            currentSchedule = schedule;
            ScheduleType = schedule != null ? type : ScheduleType.None;
        }

        /// <summary>
        /// Only a daily rule with DaysInterval 0 is run-once; ScheduleByDay is non-null whenever
        /// ScheduleType is Daily.
        /// </summary>
        public bool IsRunOnce
        {
            get { return ScheduleType == ScheduleType.Daily && ScheduleByDay.IsRunOnce; }
        }

        public string ScheduleToString()
        {
            if (ScheduleType == ScheduleType.None)
            {
                return string.Empty;
            }
            return CurrentSchedule.ToString();
        }

        /// <summary>
        /// Start and end are joined by a separator when both are set; an end alone gets an "ends:"
        /// prefix.
        /// </summary>
        public string BoundariesToString()
        {
            if (StartBoundary == null && EndBoundary == null) { return string.Empty; }

            ScheduleTextBuilder builder = new ScheduleTextBuilder();

            if (StartBoundary.HasValue)
            {
                builder.Add(StartBoundary.Value);
                if (EndBoundary.HasValue)
                {
                    builder.Add(" - ");
                }
            }

            if (EndBoundary.HasValue)
            {
                if (!StartBoundary.HasValue)
                {
                    builder.Add("ends: ");
                }
                builder.Add(EndBoundary.Value);
            }

            return builder.ToString();
        }

        public string RepetitionToString()
        {
            return Repetition?.ToString() ?? string.Empty;
        }

        #region Equals and Hash

        /// <summary>
        /// Nullable DateTime equality compares ticks only, so the Kind check makes a local and a
        /// UTC boundary with the same ticks unequal.
        /// </summary>
        protected static bool BoundaryEquals(DateTime? boundary1, DateTime? boundary2)
        {
            if (!boundary1.Equals(boundary2)) { return false; }
            if (boundary1.HasValue) { return boundary1.Value.Kind == boundary2.Value.Kind; }
            return true;
        }

        /// <summary>
        /// MaxRunTime is left out of this comparison, so changing only the maximum run time needs
        /// no reschedule.
        /// </summary>
        public bool NeedsReschedule(Schedule other)
        {
            return !Equals(other, rescheduleCheck: true);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Schedule);
        }

        public bool Equals(Schedule other)
        {
            return Equals(other, rescheduleCheck: false);
        }

        /// <summary>
        /// Enabled and the run times are not compared, and the boundaries compare by ticks, not by
        /// Kind.
        /// </summary>
        private bool Equals(Schedule other, bool rescheduleCheck)
        {
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }

            return ScheduleType == other.ScheduleType &&
                   StartBoundary.Equals(other.StartBoundary) &&
                   EndBoundary.Equals(other.EndBoundary) &&
                   AfterStartMinutesBase.Equals(other.AfterStartMinutesBase) &&
                   BeforeStartMinutesBase.Equals(other.BeforeStartMinutesBase) &&
                   (rescheduleCheck || MaxRunTime.Equals(other.MaxRunTime)) &&
                   ((CurrentSchedule == null && other.CurrentSchedule == null) || (CurrentSchedule != null && CurrentSchedule.Equals(other.CurrentSchedule))) &&
                   ((Repetition == null && other.Repetition == null) || (Repetition != null && Repetition.Equals(other.Repetition)));
        }

        /// <summary>
        /// XOR of the same fields that Equals compares, MaxRunTime included, so equal schedules
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = ScheduleType.GetHashCode() ^
                   StartBoundary.GetHashCode() ^
                   EndBoundary.GetHashCode() ^
                   AfterStartMinutesBase.GetHashCode() ^
                   BeforeStartMinutesBase.GetHashCode() ^
                   MaxRunTime.GetHashCode();

            if (CurrentSchedule != null) { hash ^= CurrentSchedule.GetHashCode(); }
            if (Repetition != null) { hash ^= Repetition.GetHashCode(); }

            return hash;
        }

        #endregion
    }

}
