/*
 * The aggregate functions a query can apply: COUNT, SUM, MAX, MIN, AVG.
 */
namespace EvneNo.Data.SqlBuilder
{
   public enum SqlAggregationType
   {
      Count,
      Sum,
      Max,
      Min,
      Avg
   }
}
