using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Mostly maps to the GUI configuration options for schedueled tasks.
    /// Also contains other settings related to task scheduling configuration.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example")]
    public class TaskConfiguration : System.IEquatable<TaskConfiguration>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskConfiguration"/> class.
        /// </summary>
        public TaskConfiguration()
        {
            // A new instance shows the user interface by default; every other flag starts false
            // and every number at zero.
            UseGui = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskConfiguration"/> class.
        /// </summary>
        /// <param name="obj">The TaskConfiguration from which values are copied.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="obj"/> is null.</exception>
        public TaskConfiguration(TaskConfiguration obj)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }

            // Every member is copied, so a field added to the class must also be copied here or
            // clones will silently drop it.
            Scope = obj.Scope;
            StopTask = obj.StopTask;
            RandomizeStart = obj.RandomizeStart;
            BeforeStartMinutes = obj.BeforeStartMinutes;
            AfterStartMinutes = obj.AfterStartMinutes;
            RunInUserContext = obj.RunInUserContext;
            UseGui = obj.UseGui;
            StartWhenAvailable = obj.StartWhenAvailable;
            SkipRunIfNew = obj.SkipRunIfNew;
            RandomDelay = obj.RandomDelay;
            // RestartOnFailure is copied into a new object so the two configurations do not share
            // it; every other member is a value type or a string.
            RestartOnFailure = obj.RestartOnFailure == null ? null : new RestartOnFailureConfiguration(obj.RestartOnFailure);
            RemoteSearchContextId = obj.RemoteSearchContextId;
            DiscoveryTeam = obj.DiscoveryTeam;
            DistributedSearchType = obj.DistributedSearchType;
            SkipNextDayMissed = obj.SkipNextDayMissed;
            SkipAfterHours = obj.SkipAfterHours;
        }

        /// <summary>
        /// Gets or sets the <see cref="ContainerTypes"/> in scope.
        /// </summary>
        [DataMember]
        public ContainerTypes Scope { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="StopTask"/> action to take when the task ends.
        /// </summary>
        [DataMember]
        public StopTask StopTask { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to randomize the task start.
        /// </summary>
        [DataMember]
        public bool RandomizeStart { get; set; }

        /// <summary>
        /// Gets or sets the number of minutes to randomize before start.
        /// </summary>
        [DataMember]
        public ushort BeforeStartMinutes { get; set; }

        /// <summary>
        /// Gets or sets the number of minutes to randomize after start.
        /// </summary>
        [DataMember]
        public ushort AfterStartMinutes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to to run using the credentials of the currently logged on
        ///  user rather than the scheduled task credentials.
        /// </summary>
        [DataMember]
        public bool RunInUserContext { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to display the user interface when running. This is only
        /// applicable when <see cref="RunInUserContext"/> is true.
        /// </summary>
        [DataMember]
        public bool UseGui { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to start the task when it becomes available if it missed
        /// a start time.
        /// </summary>
        [DataMember]
        public bool StartWhenAvailable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating Not to start if already running.
        /// </summary>
        [DataMember]
        public bool SkipRunIfNew { get; set; }

        /// <summary>
        /// Gets or sets the random delay before the task starts.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public System.TimeSpan? RandomDelay { get; set; }

        /// <summary>
        /// The serialized output of the RandomDelay.  The markup is different.
        /// </summary>
        [XmlElement("RandomDelay")]
        public string XmlRandomDelay
        {
            // XmlSerializer cannot write a TimeSpan, so it is written through this string in XML
            // duration form, for example 90 seconds becomes "PT1M30S".
            get
            {
                return RandomDelay == null ?
                    null :
                    XmlConvert.ToString(RandomDelay.Value);
            }
            set
            {
                // An empty or missing element reads back as no delay rather than a zero delay, so
                // null survives a round trip.
                RandomDelay = string.IsNullOrEmpty(value) ? null : (System.TimeSpan?)XmlConvert.ToTimeSpan(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Whether to restart of the task fails.
        /// </summary>
        [DataMember]
        public RestartOnFailureConfiguration RestartOnFailure { get; set; }

        /// <summary>
        /// Gets or sets the remote search context identifier.
        /// </summary>
        /// <value>The remote search context identifier.</value>
        [DataMember(EmitDefaultValue = false)]
        public System.Guid? RemoteSearchContextId { get; set; }

        /// <summary>
        /// Gets or sets the discovery team.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        [XmlIgnore]
        public int? DiscoveryTeam { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the type of distributed search.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DistributedSearchType DistributedSearchType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to not run the machine if it is missed.
        /// </summary>
        [DataMember]
        public bool SkipNextDayMissed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to not start if the machine is in use.
        /// </summary>
        [DataMember]
        public int SkipAfterHours { get; set; }

        /// <summary>
        /// Indicates whether the <see cref="DistributedSearchType"/> should be serialized.
        /// </summary>
        public bool DistributedSearchTypeSpecified
        {
            // The enum value zero counts as not set, so the element is left out of the XML in that
            // case.
            get { return DistributedSearchType != DistributedSearchType.None; }
        }

        ///<inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as TaskConfiguration);
        }

        /// <summary>
        /// Determines whether the specified <see cref="TaskConfiguration"/> is equal to the current <see cref="TaskConfiguration"/>.
        /// </summary>
        /// <param name="other">The <see cref="TaskConfiguration"/> to compare with the current <see cref="TaskConfiguration"/>.</param>
        /// <returns>
        /// true if the specified <see cref="TaskConfiguration"/> is equal to the current <see cref="TaskConfiguration"/>; otherwise, false.
        /// </returns>
        public bool Equals(TaskConfiguration other)
        {
            if (other == null)
            {
                return false;
            }

            // This compares references, since the class does not overload the operator.
            if (this == other)
            {
                return true;
            }

            // Equality must list the same members as GetHashCode; RemoteSearchContextId is left
            // out of both, so configurations differing only in it are equal.
            return Scope == other.Scope &&
                StopTask == other.StopTask &&
                RunInUserContext == other.RunInUserContext &&
                UseGui == other.UseGui &&
                StartWhenAvailable == other.StartWhenAvailable &&
                SkipRunIfNew == other.SkipRunIfNew &&
                RandomDelay == other.RandomDelay &&
                (RestartOnFailure == null && other.RestartOnFailure == null || RestartOnFailure != null && other.RestartOnFailure != null && RestartOnFailure.Equals(other.RestartOnFailure)) &&
                RandomizeStart == other.RandomizeStart &&
                BeforeStartMinutes == other.BeforeStartMinutes &&
                AfterStartMinutes == other.AfterStartMinutes &&
                DiscoveryTeamOptionsEqual(other) &&
                SkipAfterHours == other.SkipAfterHours &&
                SkipNextDayMissed == other.SkipNextDayMissed;
        }

        /// <summary>
        /// Determines the whether the Discovery Team options values are the same within the configurations.
        /// </summary>
        /// <param name="other">Other task configuration to compare against this one.</param>
        /// <exception cref="System.ArgumentNullException">Can not be null.</exception>
        /// <returns>The result of the comparison.</returns>
        public bool DiscoveryTeamOptionsEqual(TaskConfiguration other)
        {
            if (other == null)
            {
                throw new System.ArgumentNullException("other");
            }

            // Both discovery members must match; a null team equals only another null team.
            return DiscoveryTeam == other.DiscoveryTeam
                && DistributedSearchType == other.DistributedSearchType;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // XOR of the member hashes; matching flags can cancel each other out, which only costs
            // extra collisions, never wrong equality.
            var hashCode = Scope.GetHashCode() ^
                              StopTask.GetHashCode() ^
                              RunInUserContext.GetHashCode() ^
                              UseGui.GetHashCode() ^
                              StartWhenAvailable.GetHashCode() ^
                              SkipRunIfNew.GetHashCode() ^
                              RandomDelay.GetHashCode() ^
                              RandomizeStart.GetHashCode() ^
                              BeforeStartMinutes.GetHashCode() ^
                              AfterStartMinutes.GetHashCode() ^
                              DiscoveryTeam.GetHashCode() ^
                              DistributedSearchType.GetHashCode() ^
                              SkipAfterHours.GetHashCode() ^
                              SkipNextDayMissed.GetHashCode();

            // A null RestartOnFailure adds nothing, in step with Equals treating two nulls as
            // equal.
            if (RestartOnFailure != null)
            {
                hashCode ^= RestartOnFailure.GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="RandomDelay"/> should be serialized.
        /// </summary>
        [XmlIgnore]
        public bool RandomDelaySpecified
        {
            // XmlSerializer reads this Specified pattern, so a null delay writes no element at
            // all.
            get { return RandomDelay.HasValue; }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="RestartOnFailure"/> should be serialized.
        /// </summary>
        [XmlIgnore]
        public bool RestartOnFailureSpecified
        {
            get { return RestartOnFailure != null; }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="RemoteSearchContextId"/> should be serialized.
        /// </summary>
        [XmlIgnore]
        public bool RemoteSearchContextIdSpecified
        {
            get { return RemoteSearchContextId != null; }
        }
    }
}
