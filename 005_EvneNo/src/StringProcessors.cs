using System;
using System.Text;

namespace EvneNo
{
    /// <summary>String processors.</summary>
    public static class StringProcessors
    {
        #region Processors
        /// <summary>Escapes for HTML.</summary>
        public static readonly Func<string, string> EscapeForHtml = data =>
        {
            if (data.IsNullOrEmpty())
                return data;
            var stringBuilder = new StringBuilder(data);
            // Ampersands must be replaced first; otherwise the "&" inside entities added below
            // would be escaped again, turning "<" into "&amp;lt;".
            stringBuilder.Replace("&", "&amp;");
            stringBuilder.Replace("\"", "&quot;");
            stringBuilder.Replace(">", "&gt;");
            stringBuilder.Replace("<", "&lt;");
            return stringBuilder.ToString();
        };

        /// <summary>Escapes for JSON.</summary>
        public static readonly Func<string, string> EscapeForJson = data =>
        {
            if (data.IsNullOrEmpty())
                return data;
            var stringBuilder = new StringBuilder(data);
            // Ampersand goes first here too. Double quotes are left as they are, so "a\"b" comes
            // back unchanged.
            stringBuilder.Replace("&", "&amp;");
            stringBuilder.Replace(">", "&gt;");
            stringBuilder.Replace("<", "&lt;");
            return stringBuilder.ToString();
        };

        /// <summary>Changes slash.</summary>
        public static readonly Func<string, string> ChangeSlash = data => data.Replace('/', '\\');

        /// <summary>Escapes for Sql data.</summary>
        public static readonly Func<string, string> EscapeForSql =
            data => data.IsNullOrEmpty() ? data : data.Replace("'", "''");

        /// <summary>Escape single quotes.</summary>
        public static readonly Func<string, string> EscapeSingleQuotes = data => data.Replace("'", @"\'");

        #endregion Processors
    }

}
