using System.Collections.Generic;
using Microsoft.SqlServer.Server;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// The rows of a table valued parameter.
   /// </summary>
   public interface ISqlDataTable : IEnumerable<SqlDataRecord>
   {
   }
}
