using System;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
   public class SqlJoin : ISqlJoin
   {
      public SqlJoin(DbTable table, string field1, string field2)
         : this(table == null ? null : table.TableName, field1, field2)
      {
      }

      public SqlJoin(string table, string field1, string field2)
         : this(SqlJoinType.Inner, table, field1, field2)
      {
      }

      /// <summary>
      /// Usually, it's not a good idea to use ISqlClause-derived classes as parameters since you lose
      /// automatic escaping by SqlHelper.  On the other hand, it can be useful for custom clauses, 
      /// and if the same condition is used a lot in the code.  When using this constructor, be
      /// careful that you process the condition properly (for example using SqlHelper.GetValue for
      /// any strings).
      /// </summary>
      public SqlJoin(string table, ISqlWhereClause condition)
         : this(SqlJoinType.Inner, table, condition)
      {
      }

      public SqlJoin( SqlJoinType type, DbTable table, string field1, string field2 )
         : this( type, table == null ? null : table.TableName, field1, field2 )
      { }

      /// <summary>
      /// The join condition compares field1 and field2 in raw mode, so field2 is read as a column
      /// name and not as a string literal.
      /// </summary>
      public SqlJoin(SqlJoinType type, string table, string field1, string field2)
          : this(type, table, new SqlCondition( field1, SqlComparisonOperator.Equals, ValueMode.Raw, field2 ))
      { }

      /// <summary>
      /// No condition is added, so the ON clause is emitted with an empty condition list.
      /// </summary>
      public SqlJoin( SqlJoinType type, string table )
         : this( type, table, (ISqlWhereClause)null )
      { }

      public SqlJoin( SqlJoinType type, DbTable table, ISqlWhereClause condition )
         : this( type, table == null ? null : table.TableName, condition )
      { }

      /// <summary>
      /// Infers the SqlJoinType.Inner join mode from the presence of the ISqlWhereClause condition parameter.
      /// </summary>
      public SqlJoin( DbTable table, ISqlWhereClause condition )
         : this( SqlJoinType.Inner, table == null ? null : table.TableName, condition )
      { }

      /// <summary>
      /// Usually, it's not a good idea to use ISqlClause-derived classes as parameters since you lose
      /// automatic escaping by SqlHelper.  On the other hand, it can be useful for custom clauses, 
      /// and if the same condition is used a lot in the code.  When using this constructor, be
      /// careful that you process the condition properly (for example using SqlHelper.GetValue for
      /// any strings).
      /// </summary>
      public SqlJoin( SqlJoinType type, string table, ISqlWhereClause condition )
      {
         if( !type.IsDefined() )
            throw new ArgumentOutOfRangeException( "type" );
         if( string.IsNullOrEmpty( table ) )
            throw new ArgumentException( "table cannot be null or empty.", "table" );
            
         Type = type;
         TableName = table;
         // Top is false so these conditions render as a nested list inside ON and not as a leading
         // WHERE.
         Conditions = new SqlConditions() { Top = false };
         if( condition != null )
            Conditions.Add( condition );
      }

      public string TableName { get; set; }
      public string TableAlias { get; set; }
      public SqlConditions Conditions { get; private set; }

      public SqlJoinType Type { get; set; }

      public override string ToString()
      {
         var builder = new StringBuilder();
         switch( Type )
         {
            case SqlJoinType.Left:
               builder.Append( "LEFT OUTER" );
               break;
            case SqlJoinType.Right:
               builder.Append( "RIGHT OUTER" );
               break;
            // Any type other than Left or Right, including an Inner type, produces INNER JOIN.
            default:
               builder.Append( "INNER" );
               break;
         }
         builder.Append( " JOIN " );
         builder.Append( TableName );
         if(!StringUtility.IsNullOrEmpty(TableAlias))
         {
            builder.Append( " AS " );
            builder.Append( TableAlias );
         }
         // ON is always written, even when Conditions is empty.
         builder.Append( " ON " );
         builder.Append( Conditions );
         return builder.ToString();
      }
   }
}
