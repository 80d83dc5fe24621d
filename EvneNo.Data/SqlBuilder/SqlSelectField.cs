using System;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{

   /// <summary>
   /// Represents a field in a SELECT statement.
   /// </summary>
   public class SqlSelectField : ICloneable<SqlSelectField>
   {
      public const string All = "*";
      public const string RowCount = "@@ROWCOUNT";

      /// <summary>
      /// Copy constructor; it copies only Field and Alias.
      /// </summary>
      public SqlSelectField( SqlSelectField field )
      {
         if( field == null )
            throw new System.ArgumentNullException( "field" );

         Field = field.Field;
         Alias = field.Alias;
      }

      public SqlSelectField( string field = null, string alias = null )
      {
         Field = field;
         Alias = alias;
      }

      /// <summary>
      /// This method may be overridden to allow some fields to define their processing for GROUP BY
      /// </summary>
      public virtual string GetProcessedField()
      {
         return Field;
      }

      /// <summary>
      /// Gets or sets the field name.
      /// </summary>
      /// <value>The field.</value>
      public string Field { get; set; }

      /// <summary>
      /// Gets or sets the alias.
      /// </summary>
      /// <value>The alias.</value>
      public string Alias { get; set; }

      /// <summary>
      /// Aggregate-like subclasses return false so they stay out of the automatic GROUP BY.
      /// </summary>
      public virtual bool CanGroup
      {
         get { return true; }
      }

      public override string ToString()
      {
         if( string.IsNullOrEmpty( Alias ) )
            return GetProcessedField();

         var builder = new StringBuilder();
         builder.Append( GetProcessedField() );
         builder.Append( " AS " );
         // The alias is passed through GetSafeName, but the field text is written unchanged.
         builder.Append( SqlHelper.GetSafeName( Alias ) );

         return builder.ToString();
      }

      public virtual SqlSelectField Clone()
      {
         return new SqlSelectField( this );
      }
   }
}
