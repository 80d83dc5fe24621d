/*
 * Describes one common table expression by its alias and by whether it is the first in its WITH
 * list.
 */
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
    public class CteInfo
    {
        public CteInfo()
        {
        }

        public CteInfo(string alias, bool first = true)
        {
            Alias = alias;
            First = first;
        }

        public string Alias
        {
            get;
            set;
        }

        public bool First
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the header of a CTE body. For example, alias Rows with First true gives WITH Rows
        /// AS, a line break, and an open parenthesis on its own line. Later CTEs set First to false
        /// so they start with a comma instead.
        /// </summary>
        internal void AppendBegin(StringBuilder sb)
        {
            sb.Append(First ? "WITH " : ", ");
            sb.Append(Alias);
            sb.Append(" AS");
            sb.AppendLine();
            sb.Append("(");
            sb.AppendLine();
        }
    }
}
