/*
 * Holds the integer inputs of a simulation as a bindable, serializable object. Each property reads
 * its backing field and writes through the base class's ChangeProperty, passing its own name. The
 * DataMember attributes sit on the properties rather than the fields, so serialization reads and
 * writes through these getters and setters. No setter checks its value, so zero and negative
 * numbers are stored as given.
 */
namespace DatabaseSizeEstimator
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    using EvneNo;

    /// <summary>
    /// The contract namespace is part of the serialized form, so changing it stops data written
    /// earlier from matching this type.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example")]
    public class SimulationData : NotifyPropertyChanged
    {
        int endpoints;

        int locationsPerEndpoint;

        int matchesPerLocation;

        int logLinesPerSearch;

        int searches;

        int newLocationsPerSearch;

        int protectedLocationsPerSearch;

        int months;

        /// <summary>
        /// The name string passed to ChangeProperty must match the property name, so renaming a
        /// property means changing that string as well; the same holds for every property below.
        /// </summary>
        [DataMember]
        public int Endpoints
        {
            get
            {
                return this.endpoints;
            }

            set
            {
                this.ChangeProperty("Endpoints", ref this.endpoints, value);
            }
        }

        [DataMember]
        public int LocationsPerEndpoint
        {
            get
            {
                return this.locationsPerEndpoint;
            }

            set
            {
                this.ChangeProperty("LocationsPerEndpoint", ref this.locationsPerEndpoint, value);
            }
        }

        [DataMember]
        public int MatchesPerLocation
        {
            get
            {
                return this.matchesPerLocation;
            }

            set
            {
                this.ChangeProperty("MatchesPerLocation", ref this.matchesPerLocation, value);
            }
        }

        /// <summary>
        /// Suppresses the code-analysis compound-word naming rule for the "LogLines" part of the
        /// name; the serialized member name stays LogLinesPerSearch.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "LogLines")]
        [DataMember]
        public int LogLinesPerSearch
        {
            get
            {
                return this.logLinesPerSearch;
            }

            set
            {
                this.ChangeProperty("LogLinesPerSearch", ref this.logLinesPerSearch, value);
            }
        }

        [DataMember]
        public int Searches
        {
            get
            {
                return this.searches;
            }

            set
            {
                this.ChangeProperty("Searches", ref this.searches, value);
            }
        }

        [DataMember]
        public int NewLocationsPerSearch
        {
            get
            {
                return this.newLocationsPerSearch;
            }

            set
            {
                this.ChangeProperty("NewLocationsPerSearch", ref this.newLocationsPerSearch, value);
            }
        }

        [DataMember]
        public int ProtectedLocationsPerSearch
        {
            get
            {
                return this.protectedLocationsPerSearch;
            }

            set
            {
                this.ChangeProperty("ProtectedLocationsPerSearch", ref this.protectedLocationsPerSearch, value);
            }
        }

        [DataMember]
        public int Months
        {
            get
            {
                return this.months;
            }

            set
            {
                this.ChangeProperty("Months", ref this.months, value);
            }
        }
    }
}
