using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace EvneNo
{
    [DataContract(Namespace = "http://www.vendor.example")]
    [GenerateTypeScript(false)]
    public class SystemVersion : ICloneable<SystemVersion>, IComparable, IComparable<SystemVersion>, IEquatable<SystemVersion>
    {
        /// <summary>
        /// Version.TryParse needs at least two parts, so a single number such as "7" fails there
        /// and is read as an integer, giving major 7 with the other parts -1; negative or
        /// non-numeric input returns false with version null.
        /// </summary>
        public static bool TryParse(string input, out SystemVersion version)
        {
            Version systemVersion;
            if (!Version.TryParse(input, out systemVersion))
            {
                int major;
                if (!Int32.TryParse(input, out major) || major < 0)
                {
                    version = null;
                    return false;
                }

                version = new SystemVersion(major);
                return true;
            }

            // Version leaves an unspecified build and revision at -1, which matches this class's
            // marker for missing parts.
            version = new SystemVersion(systemVersion);
            return true;
        }

        public static SystemVersion Parse(string input)
        {
            SystemVersion version;
            if (TryParse(input, out version))
            {
                return version;
            }

            // fallback
            throw new ArgumentException("The intput string is invalid.", "input");
        }

        public SystemVersion()
        {
            this.Major = Minor = 0;
        }

        /// <summary>
        /// Only the major part is given, so all later parts become -1, the same result TryParse
        /// gives for a bare integer.
        /// </summary>
        public SystemVersion(Int32 major)
        {
            if (major < 0)
            {
                throw new ArgumentOutOfRangeException("major");
            }

            this.Major = major;
            this.Minor = -1;
            this.Build = -1;
            this.Revision = -1;
        }

        public SystemVersion(Int32 major, Int32 minor)
        {
            if (major < 0)
            {
                throw new ArgumentOutOfRangeException("major");
            }
            if (minor < 0)
            {
                throw new ArgumentOutOfRangeException("minor");
            }

            this.Major = major;
            this.Minor = minor;
            this.Build = -1;
            this.Revision = -1;
        }

        public SystemVersion(Int32 major, Int32 minor, Int32 build)
        {
            if (major < 0)
            {
                throw new ArgumentOutOfRangeException("major");
            }
            if (minor < 0)
            {
                throw new ArgumentOutOfRangeException("minor");
            }
            if (build < 0)
            {
                throw new ArgumentOutOfRangeException("build");
            }

            this.Major = major;
            this.Minor = minor;
            this.Build = build;
            this.Revision = -1;
        }

        public SystemVersion(Int32 major, Int32 minor, Int32 build, Int32 revision)
        {
            if (major < 0)
            {
                throw new ArgumentOutOfRangeException("major");
            }
            if (minor < 0)
            {
                throw new ArgumentOutOfRangeException("minor");
            }
            if (build < 0)
            {
                throw new ArgumentOutOfRangeException("build");
            }
            if (revision < 0)
            {
                throw new ArgumentOutOfRangeException("revision");
            }

            this.Major = major;
            this.Minor = minor;
            this.Build = build;
            this.Revision = revision;
        }

        /// <summary>
        /// Delegates to Parse, so invalid text throws ArgumentException before the copy constructor
        /// runs.
        /// </summary>
        public SystemVersion(String version)
            : this(Parse(version))
        {
        }

        public SystemVersion(Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            this.Major = version.Major;
            this.Minor = version.Minor;
            this.Build = version.Build;
            this.Revision = version.Revision;
        }

        public SystemVersion(SystemVersion version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            this.Major = version.Major;
            this.Minor = version.Minor;
            this.Build = version.Build;
            this.Revision = version.Revision;
        }

        [DataMember]
        public Int32 Major { get; internal set; }

        [DataMember]
        public Int32 Minor { get; internal set; }

        [DataMember]
        public Int32 Build { get; internal set; }

        [DataMember]
        public Int32 Revision { get; internal set; }

        /// <summary>
        /// Split Revision into its upper and lower 16 bits; with Revision -1 both come out as -1.
        /// </summary>
        public Int16 MajorRevision
        {
            get { return (Int16)(this.Revision >> 16); }
        }

        public Int16 MinorRevision
        {
            get { return (Int16)(this.Revision & 0xFFFF); }
        }

        /// <summary>
        /// Uses the parameterless constructor and then overwrites all four parts through the
        /// internal setters, so -1 markers are copied unchanged.
        /// </summary>
        public SystemVersion Clone()
        {
            return new SystemVersion
            {
                Major = this.Major,
                Minor = this.Minor,
                Build = this.Build,
                Revision = this.Revision
            };
        }

        Int32 IComparable.CompareTo(Object obj)
        {
            return this.CompareTo(obj as SystemVersion);
        }

        /// <summary>
        /// Parts are compared in order and the first difference decides; a null other counts as
        /// smaller. Because missing parts hold -1, comparing 2.1 with 2.1.0 stops at Build, -1
        /// against 0, and returns -1.
        /// </summary>
        public Int32 CompareTo(SystemVersion other)
        {
            if (other == null)
            {
                return 1;
            }

            if (this.Major != other.Major)
            {
                return this.Major > other.Major ? 1 : -1;
            }

            if (this.Minor != other.Minor)
            {
                return this.Minor > other.Minor ? 1 : -1;
            }

            if (this.Build != other.Build)
            {
                return this.Build > other.Build ? 1 : -1;
            }

            if (this.Revision != other.Revision)
            {
                return this.Revision > other.Revision ? 1 : -1;
            }

            return 0;
        }

        /// <summary>
        /// Handles null on the left before calling Equals, so two nulls are equal and null never
        /// equals an instance.
        /// </summary>
        public static bool operator ==(SystemVersion version1, SystemVersion version2)
        {
            if (Object.ReferenceEquals(version1, null))
            {
                return Object.ReferenceEquals(version2, null);
            }

            return version1.Equals(version2);
        }

        public static bool operator !=(SystemVersion version1, SystemVersion version2)
        {
            return !(version1 == version2);
        }

        /// <summary>
        /// The null test calls the overloaded ==, which handles null itself; a null right side
        /// reaches CompareTo, which ranks version1 higher, so the result is false.
        /// </summary>
        public static bool operator <(SystemVersion version1, SystemVersion version2)
        {
            if (version1 == null)
            {
                throw new ArgumentNullException("version1");
            }
            return version1.CompareTo(version2) < 0;
        }

        public static bool operator <=(SystemVersion version1, SystemVersion version2)
        {
            if (version1 == null)
            {
                throw new ArgumentNullException("version1");
            }

            return version1.CompareTo(version2) <= 0;
        }

        /// <summary>
        /// Defined by swapping the operands of &lt; and &lt;=, so the null check there applies to
        /// version2.
        /// </summary>
        public static bool operator >(SystemVersion version1, SystemVersion version2)
        {
            return version2 < version1;
        }

        public static bool operator >=(SystemVersion version1, SystemVersion version2)
        {
            return version2 <= version1;
        }

        /// <summary>
        /// All four parts must match exactly, so 5 (Minor -1) and 5.0 are not equal; the object
        /// casts keep these checks from calling the overloaded ==.
        /// </summary>
        public Boolean Equals(SystemVersion other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if ((object)this == (object)other)
            {
                return true;
            }

            return other.Major == this.Major &&
                   other.Minor == this.Minor &&
                   other.Build == this.Build &&
                   other.Revision == this.Revision;
        }

        public override Boolean Equals(Object obj)
        {
            return this.Equals(obj as SystemVersion);
        }

        public override Int32 GetHashCode()
        {
            return
                0 |
                ((this.Major & 0xF) << 28) |
                ((this.Minor & 0xFF) << 20) |
                ((this.Build & 0xFF) << 12) |
                (this.Revision & 0xFFF);
        }

        /// <summary>
        /// With Minor missing, only the major number is printed, such as "5"; otherwise formatting
        /// goes through ToVersion.
        /// </summary>
        public override String ToString()
        {
            if (this.Minor >= 0)
            {
                return this.ToVersion().ToString();
            }
            return this.Major.ToString();
        }

        /// <summary>
        /// Version's constructors reject negative parts, so the overload is chosen by which parts
        /// are present; a missing Minor becomes 0, so converting 5 yields 5.0.
        /// </summary>
        private Version ToVersion()
        {
            if (this.Build < 0)
            {
                return new Version(Major, Minor < 0 ? 0 : Minor);
            }

            if (this.Revision >= 0)
            {
                return new Version(Major, Minor, Build, Revision);
            }

            return new Version(Major, Minor, Build);
        }

        /// <summary>
        /// Null maps to null; any other value goes through ToVersion, so a major-only version gains
        /// a .0 minor.
        /// </summary>
        public static implicit operator Version(SystemVersion value)
        {
            return value == null ? null : value.ToVersion();
        }
    }
}
