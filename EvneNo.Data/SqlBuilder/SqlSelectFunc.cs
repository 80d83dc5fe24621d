/*
 * Builds a SELECT over a function call and fixes up its fields and FROM just before rendering.
 * When the function is table-valued, the call becomes the FROM source, and "*" is added if no
 * fields were set. Otherwise the call itself is added once as a select field and remembered in
 * funcField, so that assigning a new Func removes it first.
 */
using System;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// When a table-value function returns only one column, or a single value, you can use SqlSelectFunc to
   /// properly format the query.
   /// </summary>
   public class SqlSelectFunc : SqlSelect
   {
      public SqlSelectFunc( SqlFuncCall func = null, bool isTableValued = true )
      {
         this.func = func;
         IsTableValued = isTableValued;
      }

      private SqlSelectField funcField;
      private SqlFuncCall func;
      public SqlFuncCall Func
      {
         get { return func; }
         set 
         { 
            if( funcField != null )
            {
               Fields.Remove( funcField );
               funcField = null;
            }
            func = value;
         }
      }

      public bool IsTableValued { get; set; }

      internal override string ToString( StringBuilder sb, Action insertPreSelectStatement = null )
      {
         if( Func == null )
            throw new ApplicationException( "Func is not set." );

         if( IsTableValued )
         {
            if( Fields.Count == 0 )
               Fields.Add( "*", null );

            From = Func.ToString();
         }
         else
         {
            // Checking funcField keeps repeated ToString calls from adding the call as a field
            // again.
            if( funcField == null )
            {
               funcField = new SqlSelectField( Func.ToString(), null );
               Fields.Add( funcField );
            }
         }
         
         return base.ToString( sb, insertPreSelectStatement );
      }
   }
}
