/*
 * Writes the line break and closing parenthesis that end a common table expression opened by
 * CteInfo.AppendBegin, leaving a trailing space for what follows.
 */
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
    public class CteEndStatement : ISqlClause
    {
        internal static void Append(StringBuilder sb)
        {
            sb.AppendLine();
            sb.Append(") ");
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Append(sb);
            return sb.ToString();
        }
    }
}
