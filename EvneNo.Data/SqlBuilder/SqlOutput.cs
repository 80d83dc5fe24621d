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

      public override string ToString()
      {
         if( Fields.Count == 0 )
            return string.Empty;

         var sb = new StringBuilder( " OUTPUT " );
         Fields.Join( ",", sb, f => SqlHelper.GetUnsafeFieldName( TableAlias, SqlHelper.GetSafeName( f ) ) );
         return sb.ToString();
      }
   }
}
