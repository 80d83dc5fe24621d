/*
 * Chooses between the two APPLY forms: CROSS APPLY or OUTER APPLY.
 */
namespace EvneNo.Data.SqlBuilder
{
   public enum SqlApplyType
   {
      Cross,
      Outer
   }
}
