/*
 * Renders the opening part of a CTE section as SQL text: ToString fills a fresh StringBuilder
 * through the inherited AppendBegin and returns the result.
 */
using System.Text;

namespace EvneNo.Data
{
    namespace SqlBuilder
    {
        //
        // BEGIN section
        //
        public class CteBeginStatement : CteInfo, ISqlClause
        {
            public CteBeginStatement()
            {
            }

            /// <summary>
            /// The alias and first flag go straight to the base; first defaults to true.
            /// </summary>
            public CteBeginStatement(string alias, bool first = true)
                : base(alias, first)
            {
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                AppendBegin(sb);
                return sb.ToString();
            }
        }
    }
}
