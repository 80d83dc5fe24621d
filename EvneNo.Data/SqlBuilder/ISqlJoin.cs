namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// A table joined to the FROM table.
   /// </summary>
   public interface ISqlJoin
   {
   }
}
