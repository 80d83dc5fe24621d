namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// A piece of SQL; the text is its ToString().
   /// </summary>
   public interface ISqlClause
   {
   }
}
