using System;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// A column of a DbTable; its text is the qualified name [Table].[Field].
   /// </summary>
   public class SqlFieldName
   {
      public SqlFieldName( DbTable table, string field )
      {
         if( table == null )
            throw new ArgumentNullException( "table" );
         if( string.IsNullOrEmpty( field ) )
            throw new ArgumentException( "field is null or empty.", "field" );

         Table = table;
         FieldName = field;
      }

      public DbTable Table { get; private set; }

      public string FieldName { get; private set; }

      public override string ToString()
      {
         // TableName is already bracketed.
         return SqlHelper.GetUnsafeFieldName( Table.TableName, SqlHelper.GetSafeName( FieldName ) );
      }

      public static implicit operator string( SqlFieldName field )
      {
         return field?.ToString();
      }
   }
}
