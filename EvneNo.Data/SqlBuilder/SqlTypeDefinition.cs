using System;
using System.Data;
using Microsoft.SqlServer.Server;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// A T-SQL column type such as INT or NVARCHAR(50).
   /// </summary>
   public class SqlTypeDefinition
   {
      public SqlTypeDefinition( SqlMetaData metaData )
         : this( TypeHelper.ValidateNull( metaData ).SqlDbType, (int?)metaData.MaxLength )
      { }

      public SqlTypeDefinition( SqlDbType type, int? max = null )
      {
         Type = type;
         Max = max;
      }

      public SqlDbType Type { get; private set; }

      /// <summary>
      /// The length of a variable length type; null or negative is MAX.
      /// </summary>
      public int? Max { get; private set; }

      public static bool IsVariableLengthType( SqlDbType type )
      {
         switch( type )
         {
            case SqlDbType.Binary:
            case SqlDbType.Char:
            case SqlDbType.NChar:
            case SqlDbType.NVarChar:
            case SqlDbType.VarBinary:
            case SqlDbType.VarChar:
               return true;
            default:
               return false;
         }
      }

      /// <summary>
      /// The metadata of a TVP column for a CLR type (Nullable types take their underlying type).
      /// </summary>
      public static SqlMetaData CreateMetaData<T>( string name )
      {
         var type = Nullable.GetUnderlyingType( typeof( T ) ) ?? typeof( T );
         if( type == typeof( string ) )
            return new SqlMetaData( name, SqlDbType.NVarChar, SqlMetaData.Max );
         if( type == typeof( byte[] ) )
            return new SqlMetaData( name, SqlDbType.VarBinary, SqlMetaData.Max );
         if( type == typeof( int ) )
            return new SqlMetaData( name, SqlDbType.Int );
         if( type == typeof( long ) )
            return new SqlMetaData( name, SqlDbType.BigInt );
         if( type == typeof( short ) )
            return new SqlMetaData( name, SqlDbType.SmallInt );
         if( type == typeof( byte ) )
            return new SqlMetaData( name, SqlDbType.TinyInt );
         if( type == typeof( bool ) )
            return new SqlMetaData( name, SqlDbType.Bit );
         if( type == typeof( Guid ) )
            return new SqlMetaData( name, SqlDbType.UniqueIdentifier );
         if( type == typeof( DateTime ) )
            return new SqlMetaData( name, SqlDbType.DateTime );
         if( type == typeof( double ) )
            return new SqlMetaData( name, SqlDbType.Float );
         throw new NotSupportedException( "The type " + type + " has no SQL type." );
      }

      public override string ToString()
      {
         string name = Type.ToString().ToUpperInvariant();
         if( !IsVariableLengthType( Type ) )
            return name;

         return String.Format( "{0}({1})", name, ( Max.HasValue && Max.Value >= 0 ) ? Max.Value.ToString() : "MAX" );
      }
   }
}
