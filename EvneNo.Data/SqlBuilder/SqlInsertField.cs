/*
 * Holds one column of an INSERT together with its value and the ValueMode that decides how
 * SqlHelper.GetValue renders that value as SQL text; ToString returns only the rendered value,
 * never the field name.
 */
namespace EvneNo.Data.SqlBuilder
{
   public class SqlInsertField
   {
      private readonly ValueMode valueMode;

      /// <summary>
      /// A field without a value, in ValueMode.Raw, so it is written as NULL.
      /// </summary>
      public SqlInsertField( string field )
         : this( field, ValueMode.Raw )
      { }

      public SqlInsertField( string field, ValueMode valueMode )
         : this( field, valueMode, null )
      { }

      public SqlInsertField( string field, ValueMode valueMode, object value )
      {
         if( string.IsNullOrEmpty( field ) )
            throw new System.ArgumentException( "field is null or empty.", "field" );

         Field = field;
         this.valueMode = valueMode;
         Value = value;
      }

      /// <summary>
      /// String values default to UnicodeString mode, while the object and int overloads use Raw,
      /// so only strings get the Unicode string rendering.
      /// </summary>
      public SqlInsertField( string field, string value )
         : this( field, ValueMode.UnicodeString, value )
      { }

      public SqlInsertField( string field, object value )
         : this( field, ValueMode.Raw, value )
      { }

      public SqlInsertField( string field, int value )
         : this( field, ValueMode.Raw, value )
      { }

      public string Field { get; private set; }
      public object Value { get; set; }

      public override string ToString()
      {
         return SqlHelper.GetValue( Value, valueMode );
      }
   }
}
