namespace EvneNo.Data.SqlBuilder
{
   public enum SqlLogicalOperator
   {
      And,
      Or
   }
}
