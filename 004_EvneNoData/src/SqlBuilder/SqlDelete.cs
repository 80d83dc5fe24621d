using System;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
   public class SqlDelete : SqlClauseWithWhere
   {
      public SqlDelete( DbTable table )
      {
         if( table == null )
            throw new ArgumentNullException( "table" );

         TableName = table.TableName;
      }

      public string TableName { get; private set; }

      public override string ToString()
      {
         var sb = new StringBuilder( "DELETE " );
         AppendTopClause( sb );
         sb.Append( SqlSelect.FromKeyword );
         sb.Append( TableName );
         if( Joins.Count > 0 )
         {
            sb.AppendLine();
            Joins.Join( " \r\n", sb );
         }
         sb.Append( Where );
         return sb.ToString();
      }
   }
}
