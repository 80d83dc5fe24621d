using System.Collections.Generic;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// The OUTPUT clause of a statement, e.g. " OUTPUT inserted.[Id]"; empty while no field is added.
   /// </summary>
   public class SqlOutput
   {
      public SqlOutput( string tableAlias )
      {
         TableAlias = tableAlias;
         Fields = new List<string>();
      }

      public string TableAlias { get; private set; }

      public List<string> Fields { get; private set; }

      /// <summary>
      /// The table (variable) the rows are put into; null returns them as a result set.
      /// </summary>
      public string IntoTable { get; set; }

      public override string ToString()
      {
         if( Fields.Count == 0 )
            return string.Empty;

         var sb = new StringBuilder( " OUTPUT " );
         Fields.Join( ",", sb, f => SqlHelper.GetUnsafeFieldName( TableAlias, SqlHelper.GetSafeName( f ) ) );
         if( !StringUtility.IsNullOrEmpty( IntoTable ) )
         {
            sb.Append( " INTO " );
            sb.Append( IntoTable );
         }
         return sb.ToString();
      }
   }
}
