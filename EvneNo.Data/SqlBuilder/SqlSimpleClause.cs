namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// Performs no wrapping with SqlHelper; the string literal is returned in ToString as is.
   /// </summary>
   public class SqlSimpleClause : ISqlClause, ISqlWhereClause, ISqlJoin
   {
      readonly private string sql;

      public SqlSimpleClause( string sql )
      {
         this.sql = sql;
      }

      public override string ToString()
      {
         return sql;
      }
   }
}
