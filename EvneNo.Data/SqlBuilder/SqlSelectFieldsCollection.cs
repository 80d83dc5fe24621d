/*
 * Adds an overload that builds a SqlSelectField from a name and optional alias, appends it, and
 * returns it.
 */
using System.Collections.Generic;

namespace EvneNo.Data.SqlBuilder
{
   public class SqlSelectFieldsCollection : List<SqlSelectField>
   {
      public SqlSelectField Add( string field, string alias = null )
      {
         var selectField = new SqlSelectField( field, alias );
         Add( selectField );
         return selectField;
      }
   }
}
