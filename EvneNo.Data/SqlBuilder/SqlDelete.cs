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
         sb.Append( SqlSelect.FromKeyword );
         sb.Append( TableName );
         sb.Append( Where );
         return sb.ToString();
      }
   }
}
