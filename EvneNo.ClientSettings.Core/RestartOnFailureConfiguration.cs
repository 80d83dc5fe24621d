using System.Runtime.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// How often and after how long a failed task is restarted.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example")]
    public class RestartOnFailureConfiguration : System.IEquatable<RestartOnFailureConfiguration>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RestartOnFailureConfiguration"/> class.
        /// </summary>
        public RestartOnFailureConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RestartOnFailureConfiguration"/> class.
        /// </summary>
        /// <param name="obj">The configuration from which values are copied.</param>
        public RestartOnFailureConfiguration(RestartOnFailureConfiguration obj)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }

            Count = obj.Count;
            IntervalMinutes = obj.IntervalMinutes;
        }

        /// <summary>
        /// Gets or sets the number of restarts.
        /// </summary>
        [DataMember]
        public ushort Count { get; set; }

        /// <summary>
        /// Gets or sets the number of minutes between restarts.
        /// </summary>
        [DataMember]
        public ushort IntervalMinutes { get; set; }

        ///<inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as RestartOnFailureConfiguration);
        }

        ///<inheritdoc/>
        public bool Equals(RestartOnFailureConfiguration other)
        {
            return other != null && Count == other.Count && IntervalMinutes == other.IntervalMinutes;
        }

        ///<inheritdoc/>
        public override int GetHashCode()
        {
            return Count.GetHashCode() ^ (IntervalMinutes.GetHashCode() << 16);
        }
    }
}
