/*
 * Holds one comparison and renders it to SQL text only when ToString is called, so an unknown
 * operator or a bad IN value throws at rendering, not at construction. The constructors chain to
 * the five-argument one, which alone checks the field. Each value goes through GetValue, which
 * picks the SqlHelper formatting by ValueMode.
 */
using System;
using System.Collections;
using System.Linq;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// One comparison: field, operator and the value(s) written in the given ValueMode.
   /// </summary>
   public class SqlCondition : ISqlWhereClause
   {
      /// <summary>
      /// This overload is for operators that take no value, such as IsNotNull and NotExists;
      /// ValueMode is Raw and both values are null.
      /// </summary>
      public SqlCondition( string field, SqlComparisonOperator op )
         : this( field, op, ValueMode.Raw, null )
      { }

      public SqlCondition( string field, SqlComparisonOperator op, ValueMode valueMode, object value )
         : this( field, op, valueMode, value, null )
      { }

      public SqlCondition( string field, SqlComparisonOperator op, ValueMode valueMode, object value1, object value2 )
      {
         if( string.IsNullOrEmpty( field ) )
            throw new ArgumentException( "field is null or empty.", "field" );

         Field = field;
         Operator = op;
         ValueMode = valueMode;
         Value = value1;
         Value2 = value2;
      }

      public string Field { get; private set; }
      public SqlComparisonOperator Operator { get; private set; }
      public ValueMode ValueMode { get; private set; }
      public object Value { get; private set; }
      public object Value2 { get; private set; }

      /// <summary>
      /// For example, GetBinaryAnd("Flags", 4) gives "(Flags &amp; 4)", a bit test that can serve
      /// as the Field of a condition.
      /// </summary>
      public static string GetBinaryAnd( string field, int value )
      {
         return String.Format( "({0} & {1})", field, value );
      }

      private string GetValue( object value )
      {
         switch( ValueMode )
         {
            case ValueMode.Auto:
               return SqlHelper.GetValue( value );
            case ValueMode.Guid:
               return SqlHelper.GetValue( value, ValueMode.String );
            default:
               return SqlHelper.GetValue( value, ValueMode );
         }
      }

      public override string ToString()
      {
         switch( Operator )
         {
            case SqlComparisonOperator.Equals:
               return String.Format( "{0} = {1}", Field, GetValue( Value ) );
            case SqlComparisonOperator.GreaterOrEqual:
               return String.Format( "{0} >= {1}", Field, GetValue( Value ) );
            case SqlComparisonOperator.In:
               var values = Value as IEnumerable;
               // A string is an IEnumerable of char, so it is rejected here rather than split into
               // one value per character.
               if( values == null || Value is string )
                  throw new ArgumentException( "The IN condition needs a list of values." );
               // For example, Field "Id" with Value {3, 5} gives "Id IN (a,b)", where a and b are
               // 3 and 5 formatted by GetValue.
               return String.Format( "{0} IN ({1})", Field, values.Cast<object>().Select( GetValue ).Join( "," ) );
            case SqlComparisonOperator.Between:
               // Value is the lower bound and Value2 the upper, and both use the same ValueMode.
               return String.Format( "{0} BETWEEN {1} AND {2}", Field, GetValue( Value ), GetValue( Value2 ) );
            case SqlComparisonOperator.IsNotNull:
               return Field + " IS NOT NULL";
            case SqlComparisonOperator.NotExists:
               // Here Field carries a subquery's text, not a column name, and the values are
               // ignored.
               return String.Format( "NOT EXISTS ({0})", Field );
            default:
               throw new NotSupportedException( "The comparison operator is unknown." );
         }
      }
   }
}
