using System;
using System.Text;
using System.Web;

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
            // Quotes, backslashes and control characters get their JSON escapes, and <, > and '
            // become \u escapes, so the text can also stand inside an HTML page.
            return HttpUtility.JavaScriptStringEncode(data);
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
