/*
 * Checks ConversionHelper and the XElement attribute extensions against valid input and against
 * the null, false or exception results for invalid input. IP, MAC and hex conversions are tested
 * as round trips, times by their DateTimeKind, and generic parsing through enums, integers and
 * data-contract XML.
 */
using System;
using System.Xml.Linq;
using EvneNo.Scheduling;
using Xunit;

namespace EvneNo.Tests {
    public class ConversionTests {
        [Fact]
        public void IPAddressConversionsRoundTrip() {
            var bytes = ConversionHelper.ParseIPAddress("192.0.2.10");
            Assert.Equal("192.0.2.10", ConversionHelper.IPAddressToString(bytes));
            // The address packs big-endian: C0 = 192, 00 = 0, 02 = 2, 0A = 10.
            Assert.Equal(0xC000020AL, ConversionHelper.IPAddressToLong(bytes));
            Assert.Equal(bytes, ConversionHelper.LongToIPAddress(0xC000020AL));
            // An IPv6 input ends as null through parse and string conversion, and text that is not
            // an address parses to null.
            Assert.Null(ConversionHelper.IPAddressToString(ConversionHelper.ParseIPAddress("::1")));
            Assert.Null(ConversionHelper.ParseIPAddress("not an address"));
        }

        [Theory]
        [InlineData("00-1a:2B-3c-4d-5e", "00:1A:2B:3C:4D:5E")]
        [InlineData("00-1a-2B-3c-4d", null)]
        [InlineData("00-1a-2B-3c-4d-zz", null)]
        public void ParsesMacAddress(string input, string expected) {
            Assert.Equal(expected, ConversionHelper.MacAddressToString(ConversionHelper.ParseMacAddress(input)));
        }

        [Fact]
        public void HexStringConversions() {
            // Surrounding spaces are ignored and the output is uppercase without separators. Empty
            // text parses to an empty array, odd-length text fails TryParse, and non-hex text
            // makes HexStringToBytes throw.
            Assert.Equal(new byte[] { 0x0A, 0xFF }, ConversionHelper.HexStringToBytes(" 0aFF "));
            Assert.Equal("0AFF", ConversionHelper.BytesToHexString(new byte[] { 0x0A, 0xFF }));
            Assert.True(ConversionHelper.TryParseHexString("", out var empty));
            Assert.Empty(empty);
            Assert.False(ConversionHelper.TryParseHexString("ABC", out _));
            Assert.Throws<ArgumentException>(() => ConversionHelper.HexStringToBytes("zz"));
        }

        [Fact]
        public void TimeConversionsFollowKind() {
            var utc = new DateTime(2024, 6, 1, 12, 0, 0, DateTimeKind.Utc);
            var local = ConversionHelper.ToLocalTime(utc).Value;
            Assert.Equal(DateTimeKind.Local, local.Kind);
            Assert.Equal(utc, ConversionHelper.ToUniversalTime(local));
            var unspecified = new DateTime(2024, 6, 1, 12, 0, 0);
            // An Unspecified time is not shifted to Local. GetConvertedTime with true only
            // relabels the kind as Utc and keeps the ticks.
            Assert.Equal(DateTimeKind.Unspecified, ConversionHelper.ToLocalTime(unspecified).Value.Kind);
            var relabelled = ConversionHelper.GetConvertedTime(unspecified, true).Value;
            Assert.Equal(unspecified.Ticks, relabelled.Ticks);
            Assert.Equal(DateTimeKind.Utc, relabelled.Kind);
        }

        [Fact]
        public void ValuesConvertToTypeAndThroughDataContracts() {
            // Enum names parse case-insensitively. Malformed XML gives a default-constructed
            // object, while empty text gives null.
            Assert.Equal(DayOfWeek.Monday, ConversionHelper.GetValueAsType<DayOfWeek>("monday"));
            Assert.Equal(42, ConversionHelper.GetValueAsType<int>("42"));
            Assert.Equal(new DayOfWeekInMonth(), ConversionHelper.GetObjectFromString<DayOfWeekInMonth>("<broken"));
            Assert.Null(ConversionHelper.GetObjectFromString<DayOfWeekInMonth>(""));
        }

        [Fact]
        public void XElementAttributeValues() {
            var e = XElement.Parse("<e n='5' d='Friday' empty='' />");
            Assert.Equal(5, e.GetAttributeValue<int>("n"));
            Assert.Equal("Friday", e.GetAttributeValue("d"));
            Assert.Equal(DayOfWeek.Friday, e.GetAttributeNullableValue<DayOfWeek>("d"));
            // A missing or empty attribute falls back to the supplied default, but the nullable
            // form returns null only for a missing one and throws FormatException for an empty
            // one.
            Assert.Equal(3, e.GetAttributeValue("missing", 3));
            Assert.Equal(4, e.GetAttributeValue("empty", 4));
            Assert.Null(e.GetAttributeNullableValue<int>("missing"));
            Assert.Throws<FormatException>(() => e.GetAttributeNullableValue<int>("empty"));
        }
    }
}
