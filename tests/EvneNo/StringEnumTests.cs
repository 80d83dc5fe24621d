/*
 * Tests the string and enum helpers: ordinal and case-insensitive comparisons where null counts as
 * empty, cleanup of text for format strings, line breaks, XML and file names, splitting compound
 * words into titles, and enum names taken from EnumDisplay attributes. The two enums carry the
 * cases the enum tests need: a member with a display title, one without, one marked not to
 * display, and a flags member with a title.
 */
using System;
using System.Linq;
using Xunit;

namespace EvneNo.Tests {
    public class StringEnumTests {
        /// <summary>
        /// Red has a title, DarkBlue has none, so its title comes from splitting the name, and
        /// Hidden is marked not to display.
        /// </summary>
        public enum Color { [EnumDisplay("Bright red")] Red, DarkBlue, [EnumDisplay(false)] Hidden }

        [Flags]
        public enum Access { None = 0, Read = 1, [EnumDisplay("Write access")] Write = 2 }

        [Fact]
        public void StringComparisonsTreatNullAsEmpty() {
            Assert.True("abc".EqualsOrdinalIgnoreCase("ABC"));
            Assert.False("abc".EqualsOrdinal("ABC"));
            // Null equals empty when it is the receiver, yet a non-empty string does not equal
            // null.
            Assert.True(((string)null).EqualsIgnoreCase(""));
            Assert.False("a".EqualsIgnoreCase(null));
        }

        [Fact]
        public void StringCleanup() {
            Assert.Equal("a{{b}}", StringUtility.ReplaceForFormat("a{b}"));
            Assert.Equal("a b c", StringUtility.RemoveNewLines(" a \r\n b\rc "));
            // A \r\n pair counts as one break but \n\r as two, which leaves an empty line between
            // b and c.
            Assert.Equal(new[] { "a", "b", "", "c" }, StringUtility.SplitTextOnNewLines("a\r\nb\n\rc"));
            // The control character becomes a space while the tab is kept.
            Assert.Equal("a b\tc", StringUtility.SanitizeXmlString("a\u0001b\tc"));
            // The slash is replaced with an underscore, and null gives an empty string.
            Assert.Equal("a_b", StringUtility.SanitizeFileName("a/b"));
            Assert.Equal(string.Empty, StringUtility.SanitizeFileName(null));
        }

        /// <summary>
        /// Runs of capitals stay together until the last capital that starts a lower-case word,
        /// digits stay with the word before them, and a lower-case start is kept as is.
        /// </summary>
        [Theory]
        [InlineData("XMLParser", "XML Parser")]
        [InlineData("MyURL2", "My URL2")]
        [InlineData("myName", "my Name")]
        public void TitlesFromCompoundWords(string words, string title) {
            Assert.Equal(title, words.GetTitleFromCompoundWords());
        }

        [Fact]
        public void EnumNamesUseDisplayTitles() {
            Assert.Equal("Bright red", EnumUtility.GetNameFromValue(Color.Red, true));
            Assert.Equal("Red", EnumUtility.GetNameFromValue(Color.Red));
            Assert.Equal("Dark Blue", EnumUtility.GetNameFromValue(Color.DarkBlue, true));
            // A value with no matching member is named by its number as text.
            Assert.Equal("9", EnumUtility.GetNameFromValue((Color)9, true));
            // This overload also returns the attribute; for Hidden its Display is false.
            Assert.Equal("Hidden", EnumUtility.GetNameFromValue(Color.Hidden, out var attribute));
            Assert.False(attribute.Display);
            // Flags values are named one member at a time in declaration order, not the order
            // written, each by its title when it has one.
            Assert.Equal("Read, Write access", EnumUtility.GetFlagsNamesFromValue(Access.Write | Access.Read, true));
        }

        [Fact]
        public void EnumListsHideUndisplayedMembers() {
            // Hidden is left out, so the list has two entries, with values 0 and 1.
            var list = EnumUtility.GetValuesAsList<Color>();
            Assert.Equal(new[] { "Bright red", "Dark Blue" }, list.Select(p => p.Name));
            Assert.Equal(new[] { 0, 1 }, list.Select(p => p.Value));
            // Parse ignores case, and TryParse returns null for an unknown name rather than
            // throwing.
            Assert.Equal(Color.DarkBlue, EnumUtility.Parse<Color>("darkblue"));
            Assert.Null(EnumUtility.TryParse<Color>("nope"));
            Assert.False(((Color)9).IsDefined());
        }
    }
}
