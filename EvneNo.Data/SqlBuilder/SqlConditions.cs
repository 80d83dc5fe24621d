using System.Collections.Generic;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// Conditions joined with AND (or OR, see Aggregate). With Top set the text starts with a new
   /// line and WHERE; an empty list gives no text.
   /// </summary>
   public class SqlConditions : List<ISqlWhereClause>, ISqlWhereClause
   {
      public SqlConditions()
         : this( true )
      { }

      public SqlConditions( bool top )
      {
         Top = top;
      }

      public bool Top { get; set; }

      public SqlLogicalOperator Aggregate { get; set; }

      public SqlCondition Add( string field, SqlComparisonOperator op )
      {
         return Add( new SqlCondition( field, op ) );
      }

      public SqlCondition Add( string field, SqlComparisonOperator op, object value )
      {
         return Add( field, op, ValueMode.Auto, value );
      }

      public SqlCondition Add( string field, SqlComparisonOperator op, ValueMode valueMode, object value )
      {
         return Add( new SqlCondition( field, op, valueMode, value ) );
      }

      public SqlCondition Add( SqlCondition condition )
      {
         base.Add( condition );
         return condition;
      }

      public override string ToString()
      {
         return ToString( Top );
      }

      private string ToString( bool top )
      {
         if( Count == 0 )
            return string.Empty;

         var sb = new StringBuilder();
         if( top )
         {
            sb.AppendLine();
            sb.Append( SqlSelect.WhereKeyword );
         }
         string separator = ( Aggregate == SqlLogicalOperator.Or ) ? " OR " : " AND ";
         // Nested lists are put in parentheses and never get the WHERE keyword.
         this.Join( separator, sb, c => ( c is SqlConditions ) ? "(" + ( (SqlConditions)c ).ToString( false ) + ")" : c.ToString() );
         return sb.ToString();
      }
   }
}
