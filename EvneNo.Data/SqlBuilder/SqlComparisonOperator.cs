/*
 * The comparisons SqlCondition renders; each member has one ToString case.
 */
namespace EvneNo.Data.SqlBuilder
{
   public enum SqlComparisonOperator
   {
      Equals,
      GreaterOrEqual,
      In,
      Between,
      IsNotNull,
      NotExists
   }
}
