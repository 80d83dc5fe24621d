using System.Collections.Generic;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// Base of the statements that have a WHERE clause, joins and TOP.
   /// </summary>
   public abstract class SqlClauseWithWhere : ISqlClause
   {
      protected SqlClauseWithWhere()
      {
         Where = new SqlConditions();
         Joins = new List<ISqlJoin>();
      }

      public SqlConditions Where { get; private set; }

      public List<ISqlJoin> Joins { get; private set; }

      public int? Top { get; set; }

      protected void AppendTopClause( StringBuilder sb )
      {
         if( Top.HasValue )
            sb.AppendFormat( "TOP ({0}) ", Top.Value );
      }
   }
}
