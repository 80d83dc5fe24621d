/*
 * Tests SystemVersion parsing, ordering, cloning, and conversion to System.Version. It also tests
 * VersionHelper, which strips revisions and packs a four-part version into a 64-bit long that can
 * also be decoded into a timestamp.
 */
using System;
using Xunit;

namespace EvneNo.Tests {
    public class VersionTests {
        [Fact]
        public void ParsesComparesAndConverts() {
            var v = SystemVersion.Parse("7.2.1");
            Assert.Equal(new Version(7, 2, 1), (Version)v);
            Assert.True(v > SystemVersion.Parse("7.2"));
            Assert.Equal(v, v.Clone());
            Assert.Equal("7.2.1", v.ToString());
        }

        [Fact]
        public void MajorOnlyVersionConvertsToMajorZero() {
            var v = SystemVersion.Parse("7");
            Assert.Equal("7", v.ToString());
            // ToString keeps the single part "7", but conversion to System.Version yields 7.0.
            Assert.Equal(new Version(7, 0), (Version)v);
            // StripRevision drops only a fourth part, so versions with one to three parts are
            // unchanged.
            Assert.Equal("7", VersionHelper.StripRevision(v).ToString());
            Assert.Equal("1.2", VersionHelper.StripRevision(SystemVersion.Parse("1.2")).ToString());
            Assert.Equal("1.2.3", VersionHelper.StripRevision(SystemVersion.Parse("1.2.3.4")).ToString());
        }

        [Fact]
        public void AbsentPartsSortBelowZeroAndNullSortsLowest() {
            Assert.True(SystemVersion.Parse("7") < SystemVersion.Parse("7.0"));
            Assert.True(SystemVersion.Parse("7.0") < SystemVersion.Parse("7.0.0"));
            Assert.True(SystemVersion.Parse("7.0.0.1") < SystemVersion.Parse("7.1"));
            // CompareTo treats null as lowest, but the < operator throws ArgumentNullException
            // when its left operand is null.
            Assert.True(SystemVersion.Parse("1.0").CompareTo(null) > 0);
            Assert.Throws<ArgumentNullException>(() => null < SystemVersion.Parse("1.0"));
        }

        [Theory]
        [InlineData("x")]
        [InlineData("-1")]
        public void RejectsInvalidInput(string input) {
            // Both non-numeric and negative input are rejected, and TryParse leaves the out value
            // null.
            Assert.False(SystemVersion.TryParse(input, out var v));
            Assert.Null(v);
            Assert.Throws<ArgumentException>(() => SystemVersion.Parse(input));
        }

        [Fact]
        public void LongVersionRoundTrips() {
            Assert.Equal(0x0001000200030004L, VersionHelper.ToLong(new Version(1, 2, 3, 4)));
            Assert.Equal(new Version(1, 2, 3, 4), VersionHelper.FromLong(0x0001000200030004L));
            // A freshly generated version decoded with ToDateTime must lie within the last minute
            // of UTC now.
            var stamp = VersionHelper.ToDateTime(VersionHelper.FromLong(VersionHelper.GetNewVersion()), false);
            Assert.InRange(DateTime.UtcNow - stamp, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }
    }
}
