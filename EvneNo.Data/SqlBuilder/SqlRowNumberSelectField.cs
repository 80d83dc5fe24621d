using System;
using System.Collections.Generic;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// ROW_NUMBER() OVER (ORDER BY ...) AS [alias].
   /// </summary>
   public class SqlRowNumberSelectField : SqlSelectField
   {
      private readonly List<FieldOrder> order;

      public SqlRowNumberSelectField( List<FieldOrder> order, string alias )
         : base( null, alias )
      {
         if( order == null || order.Count == 0 )
            throw new ArgumentException( "order is null or empty.", "order" );

         this.order = order;
         RankingFunction = "ROW_NUMBER";
      }

      public string RankingFunction { get; set; }

      public override bool CanGroup
      {
         get { return false; }
      }

      public override string GetProcessedField()
      {
         return String.Format( "{0}() OVER ({1}{2})", RankingFunction, SqlSelect.OrderByKeyword, order.Join( "," ) );
      }

      public override SqlSelectField Clone()
      {
         return new SqlRowNumberSelectField( order, Alias ) { RankingFunction = RankingFunction };
      }
   }
}
