namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// A condition usable in WHERE, HAVING, ON and CASE WHEN.
   /// </summary>
   public interface ISqlWhereClause
   {
   }
}
