/*
 * Wraps another select field so that its SQL text is the inner field's processed text placed into
 * a composite format string. The wrapper keeps its own clone of the inner field, copies its Field
 * and Alias, and takes CanGroup from it. Because GetProcessedField is overridden, the base
 * ToString and GROUP BY generation both use the wrapped text.
 */
using System;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// Wraps a SqlSelectField and returns the specified wrapper in GetProcessedField
   /// </summary>
   public class SqlSelectFieldRuntimeWrapper : SqlSelectField
   {
      private readonly string wrapper;
      private readonly SqlSelectField field;

      public SqlSelectFieldRuntimeWrapper( SqlSelectFieldRuntimeWrapper field )
         : base( field )
      {
         if( field == null )
            throw new ArgumentNullException( "field" );

         wrapper = field.wrapper;
         this.field = field.field.Clone();
      }

      public SqlSelectFieldRuntimeWrapper( SqlSelectField field, string wrapper )
         : base( null, null )
      {
         if( field == null )
            throw new ArgumentNullException( "field" );

         Field = field.Field;
         Alias = field.Alias;

         this.field = field.Clone();
         this.wrapper = wrapper;
      }

      public override bool CanGroup
      {
         get{ return field.CanGroup; }
      }

      public override string GetProcessedField()
      {
         // With wrapper "UPPER({0})" and inner text "t.Name", this returns "UPPER(t.Name)".
         return String.Format( wrapper, field.GetProcessedField() );
      }

      public override SqlSelectField Clone()
      {
         return new SqlSelectFieldRuntimeWrapper( this );
      }
   }
}
