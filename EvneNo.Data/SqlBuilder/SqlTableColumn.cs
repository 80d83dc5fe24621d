/*
 * Describes one column of a SqlTable as a name plus a SqlTypeDefinition, rendered as "Name Type".
 * It can be built from SqlMetaData, from an explicit type definition, or from a SqlDbType with an
 * optional size. Table is set by SqlTable.Add and must be set before FullName is read.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Microsoft.SqlServer.Server;

namespace EvneNo.Data.SqlBuilder
{
   public class SqlTableColumn
   {
      public SqlTableColumn() { }

      [SuppressMessage( "Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "metaData" )]
      public SqlTableColumn(SqlMetaData metaData)
      {
         if (metaData == null)
            throw new ArgumentNullException("metaData");

         Name = metaData.Name;
         Type = new SqlTypeDefinition(metaData);
      }

      public SqlTableColumn(string name, SqlTypeDefinition type)
      {
         Name = name;
         Type = type;
      }

      public SqlTableColumn(string name, SqlDbType type, int? max = null)
      {
         Name = name;
         Type = new SqlTypeDefinition(type, max);
      }

      public String Name { get; set; }

      public String FullName
      {
         get
         {
            if (Table == null)
               throw new InvalidOperationException();

            // The column is qualified with the table's Name rather than its TableName, through
            // SqlHelper.GetFieldName.
            return SqlHelper.GetFieldName(Table.Name, Name);
         }
      }

      public SqlTypeDefinition Type { get; set; }

      public bool PrimaryKey { get; set; }

      public SqlTable Table { get; internal set; }

      [SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "We throw exceptions here to easily detect problems in the application." )]
      public override string ToString()
      {
         // Rendering needs both Name and Type; if either is missing it throws instead of writing
         // an incomplete column definition.
         if( Name == null || Type == null )
            throw new ApplicationException();

         var builder = new StringBuilder();
         builder.Append(Name);
         builder.Append(" ");
         builder.Append(Type);
         return builder.ToString();
      }
   }
}
