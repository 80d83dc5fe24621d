using System.Collections;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// A piece of SQL; the text is its ToString().
   /// </summary>
   public interface ISqlClause
   {
   }

   /// <summary>
   /// A condition usable in WHERE, HAVING, ON and CASE WHEN.
   /// </summary>
   public interface ISqlWhereClause
   {
   }

   /// <summary>
   /// A table joined to the FROM table.
   /// </summary>
   public interface ISqlJoin
   {
   }

   /// <summary>
   /// The rows of a table valued parameter.
   /// </summary>
   public interface ISqlDataTable : IEnumerable<SqlDataRecord>
   {
   }

   public enum SqlComparisonOperator
   {
      Equals,
      GreaterOrEqual,
      In,
      Between,
      IsNotNull,
      NotExists
   }

   public enum SqlLogicalOperator
   {
      And,
      Or
   }

   public enum SqlAggregationType
   {
      Count,
      Sum,
      Max,
      Min,
      Avg
   }

   public enum SqlJoinType
   {
      Inner,
      Left,
      Right
   }

   public enum SqlApplyType
   {
      Cross,
      Outer
   }

   /// <summary>
   /// How a value is written into the SQL text (see SqlHelper.GetValue).
   /// </summary>
   public enum ValueMode
   {
      /// <summary>As is (numbers, column names, expressions).</summary>
      Raw,
      /// <summary>N'...'</summary>
      UnicodeString,
      /// <summary>'...'</summary>
      String,
      /// <summary>A GUID, written as '...'.</summary>
      Guid,
      /// <summary>Chosen from the value's type (SqlHelper.GetValueMode).</summary>
      Auto
   }
}
