namespace EvneNo
{
    using System;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    ///   This class contains a set of version manipulation methods.
    ///   The ModelVersion is long type, which stores a version number in
    ///   a following format. This format is meant to be compatible with the standard
    ///   <see cref="System.Version" /> type, thus it internally stores:
    ///   Where bits are:
    ///   - Major   48-63
    ///   - Minor   32-47
    ///   - Build   16-31
    ///   - Revision 0-15
    /// </summary>
    /// <remarks>
    ///   The <see cref="System.Version.Build" /> is a catastrophically harmful idea which is left in
    ///   the standard library for backwards compatability. The <see cref="System.Version.Build" /> field's semantic is not defined,
    ///   which means one day one team will be using it to store a day number, and another number to store a seconds elapsed, and so on.
    /// </remarks>
    public static class VersionHelper
    {
        #region Public methods

        /// <summary>
        ///   Gets the new version.
        /// </summary>
        public static long GetNewVersion()
        {
            // Produces 16 decimal digits of UTC time: four for the year, then two each for month,
            // day, hour, minute, second and hundredths. This fits in a long.
            return long.Parse(DateTime.UtcNow.ToString("yyyyMMddHHmmssff"));
        }

        /// <summary>
        ///   Creates a new structured Version from a long.
        /// </summary>
        public static Version FromLong(long versionLong)
        {
            // Each 16-bit field is masked after the shift. For example, 0x0001000200030004 gives
            // 1.2.3.4.
            var major = (int)((versionLong >> 48) & 0xFFFFL);
            var minor = (int)((versionLong >> 32) & 0xFFFFL);
            var build = (int)((versionLong >> 16) & 0xFFFFL);
            var revision = (int)(versionLong & 0xFFFFL);

            return new Version(major, minor, build, revision);
        }

        /// <summary>
        ///   Converts System.Version to a long format.
        /// </summary>
        public static long ToLong(Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // Each part keeps only its low 16 bits. An undefined Build or Revision is -1 and
            // becomes 0xFFFF (65535).
            long ret = version.Major & 0xFFFFL;
            ret = ret << 16 | (version.Minor & 0xFFFFL);
            ret = ret << 16 | (version.Build & 0xFFFFL);
            ret = ret << 16 | (version.Revision & 0xFFFFL);
            return ret;
        }

        /// <summary>
        ///   Converts the System.Version to date time.
        /// </summary>
        /// <param name="version">The version to convert.</param>
        /// <param name="localTime">Whether local time should be used.</param>
        public static DateTime ToDateTime(Version version, bool localTime)
        {
            // Requires the long to print as exactly 16 digits in the timestamp layout.
            // AssumeUniversal reads the digits as UTC but returns local time, which is why both
            // branches convert explicitly.
            var utc = DateTime.ParseExact(ToLong(version).ToString(), "yyyyMMddHHmmssff", CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal);

            return localTime ? utc.ToLocalTime() : utc.ToUniversalTime();
        }

        /// <summary>
        ///   Gets the version of the current solution.
        /// </summary>
        /// <param name="includeRevision">Whether the <see cref="Version.Revision" /> part should be included in the result.</param>
        public static Version GetCurrentVersion(bool includeRevision = false)
        {
            // This is the version of the assembly containing this helper, not the entry
            // application.
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            return includeRevision ? version : StripRevision(version);
        }

        /// <summary>
        ///   Strips the revision.
        /// </summary>
        public static SystemVersion StripRevision(SystemVersion version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            return new SystemVersion(version) { Revision = -1 };
        }
      
        /// <summary>
        ///   Strips the revision.
        /// </summary>
        public static Version StripRevision(Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // Revision becomes -1, which ToLong would store as 0xFFFF.
            return new Version(version.Major, version.Minor, version.Build);
        }

        #endregion
    }
}
