/*
 * Base class for table definitions whose column list is rendered inside parentheses after the
 * derived type's header. Columns are added through Add, which also sets each column's Table
 * back-reference. Columns exposes the same list read-only. Derived types supply TableName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using EvneNo.Data;

namespace EvneNo.Data.SqlBuilder
{
   public abstract class SqlTable : ISqlClause
   {

      public string Name { get; set; }

      public abstract string TableName { get; }

      protected readonly List<SqlTableColumn> columns = new List<SqlTableColumn>();

      protected SqlTable(string name = null)
      {
         Name = name;
         Columns = new ReadOnlyCollection<SqlTableColumn>( columns );
      }

      public string GetWithAlias( string alias = null )
      {
         // The alias is used first, then Name; if both are null the result is TableName followed
         // by a single space.
         return String.Format("{0} {1}", TableName, alias ?? Name ?? String.Empty);
      }

      public ReadOnlyCollection<SqlTableColumn> Columns { get; private set; }

      public SqlTableColumn Add( SqlTableColumn column )
      {
         if( column == null )
            throw new ArgumentNullException("column");

         columns.Add(column);
         column.Table = this;
         return column;
      }

      public override string ToString()
      {
         var builder = new StringBuilder();

         builder.AppendLine();
         builder.AppendLine("(");

         if(Columns.Count > 0)
         {
            int fieldCounter = 0;

            // hasPrimaryKey is true only when more than one column is a key. In that case a
            // separate PRIMARY KEY(a, b) constraint is written after the columns. With exactly one
            // key column, that column gets an inline PRIMARY KEY instead.
            bool hasPrimaryKey = (Columns.Count(c => c.PrimaryKey) > 1);
            // The loop writes a comma between columns but not after the last one. It runs only
            // when at least one column exists.
            while(true)
            {
               builder.AppendLine();
               var column = Columns[fieldCounter];
               builder.Append(column);

               // Only do a line primary key if there is only one
               if ( column.PrimaryKey && !hasPrimaryKey )
                  builder.Append( " PRIMARY KEY" );

               fieldCounter ++;
               if (fieldCounter == Columns.Count)
                  break;

               builder.Append(",");
            }

            // Have to use a PRIMARY KEY statement that is NOT on a line
            if (hasPrimaryKey)
            {
               builder.Append(",");
               builder.AppendLine();
               builder.Append("PRIMARY KEY(");
               Columns.Where(c => c.PrimaryKey).Select( c => c.Name ).Join(", ", builder );
               builder.Append(")");
            }
         }

         builder.AppendLine();
         builder.AppendLine(")");

         return builder.ToString();
      }
   }
}
