namespace EvneNo.Data.SqlBuilder
{
   public enum SqlJoinType
   {
      Inner,
      Left,
      Right
   }
}
