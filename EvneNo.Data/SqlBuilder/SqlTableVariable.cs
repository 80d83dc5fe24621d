/*
 * Renders a DECLARE statement for a table variable whose SQL name is Name prefixed with '@'.
 * Without a TypeName, the column list from SqlTable follows TABLE. Otherwise the variable is
 * declared with that table type and the columns are not written.
 */
using System;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
   public class SqlTableVariable : SqlTable
   {
      public SqlTableVariable(string name = null)
         : base(name)
      {
      }


      public override string TableName
      {
         get
         {
            return String.Concat( '@', Name );
         }
      }

      public string TypeName { get; set; }

      public override string ToString()
      {
         var builder = new StringBuilder();
         builder.Append("DECLARE ");
         builder.Append(TableName);

         if (StringUtility.IsNullOrEmpty(TypeName))
         {
            builder.Append(" TABLE");

            builder.Append(base.ToString());
         }
         else
         {
            builder.Append(" ");
            builder.Append(TypeName);
         }

         return builder.ToString();
      }
   }
}
