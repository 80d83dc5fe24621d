using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EvneNo
{
    /// <summary>
    /// Utility methods that provide string helper operations.
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// Determines whether the specified string is equal to another specified string
        /// using ordinal comparison and case-insensitive.
        /// </summary>
        /// <param name="str1">The first string.</param>
        /// <param name="str2">The second string.</param>
        /// <returns>
        /// true if the <paramref name="str1"/> is a null reference and the <paramref name="str2"/>
        /// is an empty string or a null reference or if the value of <paramref name="str1"/> is
        /// the same as the value of <paramref name="str2"/>; otherwise, false.
        /// </returns>
        public static bool EqualsOrdinalIgnoreCase(this string str1, string str2)
        {
            return AreEqual(str1, str2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether the specified string is equal to another specified string
        /// using ordinal comparison and case sensitive.
        /// </summary>
        /// <param name="str1">The first string.</param>
        /// <param name="str2">The second string.</param>
        /// <returns>
        /// true if the <paramref name="str1"/> is a null reference and the <paramref name="str2"/>
        /// is an empty string or a null reference or if the value of <paramref name="str1"/> is
        /// the same as the value of <paramref name="str2"/>; otherwise, false.
        /// </returns>
        public static bool EqualsOrdinal(this string str1, string str2)
        {
            return AreEqual(str1, str2, StringComparison.Ordinal);
        }

        /// <summary>
        /// Determines whether the specified string is equal to another specified string
        /// using culture sensitive and case-insensitive.
        /// </summary>
        /// <param name="str1">The first string.</param>
        /// <param name="str2">The second string.</param>
        /// <returns>
        /// true if the <paramref name="str1"/> is a null reference and the <paramref name="str2"/>
        /// is an empty string or a null reference or if the value of <paramref name="str1"/> is
        /// the same as the value of <paramref name="str2"/>; otherwise, false.
        /// </returns>
        public static bool EqualsIgnoreCase(this string str1, string str2)
        {
            return AreEqual(str1, str2, StringComparison.CurrentCultureIgnoreCase);
        }

        private static bool AreEqual(string str1, string str2, StringComparison comparison)
        {
            // Null and empty count as equal to each other in every comparison mode.
            if (IsNullOrEmpty(str1) && IsNullOrEmpty(str2))
            {
                return true;
            }
            if (IsNullOrEmpty(str1) || IsNullOrEmpty(str2))
            {
                return false;
            }
            // Strings of different lengths are always unequal, even in culture-sensitive mode
            // where the framework alone could call them equal.
            if (str2.Length != str1.Length)
            {
                return false;
            }
            // Lengths are equal here, so comparing str2.Length characters covers both whole
            // strings.
            return String.Compare(str1, 0, str2, 0, str2.Length, comparison) == 0;
        }

        public static string ReplaceForFormat(string str)
        {
            // Doubling the braces lets the text go through string.Format as a literal. Example:
            // "a{b}" becomes "a{{b}}". Null and empty come back unchanged.
            return string.IsNullOrEmpty(str) ? str : str.Replace("{", "{{").Replace("}", "}}");
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return String.IsNullOrEmpty(str);
        }

        public static bool IsNullOrWhiteSpace(this string str)
        {
            return String.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// Replaces every character of the specified string that is not valid
        /// with the specified replacement character.
        /// </summary>
        /// <param name="value">The string to convert/replace invalid characters in.</param>
        /// <param name="isValid">Function that returns whether the specified character
        /// is valid or not. True is returned if the specified character
        /// is valid, otherwise false.</param>
        /// <param name="replacement">The character to use as replacement whenever a
        /// invalid character is encountered.</param>
        /// <returns>
        /// A string where all invalid characters have been replaced.
        /// </returns>
        private static string SanitizeString(string value, Func<char, bool> isValid,
            char replacement)
        {
            if (isValid == null)
            {
                throw new ArgumentNullException("isValid");
            }
            // A null value gives an empty string, not null.
            if (IsNullOrEmpty(value))
            {
                return String.Empty;
            }
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                sb.Append(isValid(c) ? c : replacement);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Removes any occurences of new lines from the specified string.
        /// Every occurence of carriage return and new lines are converted/replaced with a white space,
        /// and every line is trimmed.
        /// Carriage returns and new lines makes the text wrap/span across multiple rows,
        /// which is not displayed properly in the result view where there only is one row per file.
        /// </summary>
        public static string RemoveNewLines(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            // The lines are trimmed and joined with single spaces. Example: " a \r\n b " becomes
            // "a b". Blank lines still add a space each.
            StringBuilder sb = new StringBuilder();
            string[] lines = SplitTextOnNewLines(value);
            // Split always returns at least one element, so this branch runs for any non-empty
            // value.
            if (lines.Length > 0)
            {
                int i = 0;
                while (true)
                {
                    sb.Append(lines[i++].Trim());
                    if (i >= lines.Length)
                    {
                        break;
                    }
                    sb.Append(" ");
                }
            }
            return sb.ToString();
        }

        public static string[] SplitTextOnNewLines(string value)
        {
            // "\r\n" must be replaced before a lone "\r", or each Windows line break would count
            // as two breaks and add an empty line. Null gives an empty array.
            return value?.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n') ?? new string[0];
        }

        /// <summary>
        /// Fixes strings that contains invalid characters that is not allowed in XML.
        /// All invalid characters is converted/replaced to a whitespace instead.
        /// </summary>
        /// <param name="xml">The string to convert/replace invalid characters in.</param>
        /// <returns>
        /// An string that is valid in XML (all invalid characters have been replaced).
        /// </returns>
        public static string SanitizeXmlString(string xml)
        {
            // Only tab, LF, CR and the ranges U+0020–U+D7FF and U+E000–U+FFFD are kept. The test
            // looks at single UTF-16 code units, so both halves of a surrogate pair fall outside
            // these ranges and become two spaces.
            return SanitizeString(xml, c => c == '\t' || c == '\n' || c == '\r'
                || (c >= ' ' && c <= '\uD7FF')
                || (c >= '\uE000' && c <= '\uFFFD'), ' ');
        }

        public static List<Char> GetInvalidPathCharacters(
            bool includePathCharacters = true)
        {
            // The file-name set also contains the directory separators, so passing true cleans a
            // single path segment. Passing false keeps the separators.
            return (includePathCharacters
                ? Path.GetInvalidFileNameChars()
                : Path.GetInvalidPathChars()).ToList();
        }

        public static string SanitizeFileName(string path,
            bool cleanPathCharacters = true)
        {
            var invalidChars = GetInvalidPathCharacters(cleanPathCharacters);
            // Example with the default: "a/b:c" becomes "a_b_c". Null or empty input gives an
            // empty string.
            return SanitizeString(path, c => !invalidChars.Contains(c), '_');
        }

        /// <summary>
        /// Returns a string where the words are split up. The words must be
        /// written in CamelCase.
        /// </summary>
        /// <param name="words">The words that are written in CamelCase.</param>
        /// <returns>The new title string version of the compound words specified.</returns>
        public static string GetTitleFromCompoundWords(this string words)
        {
            if (String.IsNullOrEmpty(words))
            {
                throw new ArgumentException(
                    @"words cannot be null or empty.", "words");
            }
            var title = new StringBuilder();
            int len = words.Length;
            var run = new StringBuilder();
            // Runs of uppercase letters and digits are buffered in run until a lowercase or
            // other character ends them.
            for (int i = 0; i < len; i++)
            {
                char c = words[i];
                // Digits are treated like capitals, so they stay attached to the run before them.
                if (Char.IsUpper(c) || Char.IsDigit(c))
                {
                    run.Append(c);
                }
                else
                {
                    if (run.Length > 0)
                    {
                        if (title.Length > 0)
                        {
                            title.Append(" ");
                        }
                        // The last capital of a run of several starts the next word. Example:
                        // "XMLParser" becomes "XML Parser".
                        if (run.Length > 1)
                        {
                            int lastposition = run.Length - 1;
                            var lastletter = run[lastposition];
                            run.Length = lastposition;
                            title.Append(run);
                            title.Append(" ");
                            title.Append(lastletter);
                        }
                        else
                        {
                            title.Append(run);
                        }
                        run.Length = 0;
                    }
                    // The character that ended the run is appended right after it. A leading
                    // lowercase word, as in "myName", becomes "my Name".
                    title.Append(c);
                }
            }
            // A run still open at the end is kept whole. Example: "MyURL2" becomes "My URL2".
            if (run.Length > 0)
            {
                if (title.Length > 0)
                {
                    title.Append(" ");
                }
                title.Append(run);
            }
            return title.ToString();
        }
    }
}
