using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using System.Text;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// Allows building SELECT statements.
   /// </summary>
   public class SqlSelect : SqlClauseWithWhere
   {
      #region Paging
      /// <summary>
      /// Default alias of the derived table that wraps the query when paging is on.
      /// </summary>
      private const string PagingTableAlias = "PagingTable";
      /// <summary>
      /// Default column name for the ROW_NUMBER() value added when paging is on.
      /// </summary>
      public const string PagingRowAlias = "PagingRowNumber";
      #endregion

      public const string FromKeyword = "FROM ";
      protected internal const string WhereKeyword = "WHERE ";
      protected const string GroupByKeyword = "GROUP BY ";
      protected internal const string OrderByKeyword = "ORDER BY ";

      /// <summary>
      /// Initializes a new instance of the <see cref="SqlSelect"/> class.
      /// </summary>
      /// <param name="from">The from.</param>
      public SqlSelect( string from )
         : this()
      {
         if( StringUtility.IsNullOrEmpty( from ) )
            throw new System.ArgumentException( "from is null or empty.", "from" );

         From = from;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="SqlSelect"/> class.
      /// </summary>
      /// <param name="from">The from.</param>
      public SqlSelect( DbTable from )
         : this()
      {
         if( from == null )
            throw new System.ArgumentNullException( "from" );

         From = from.TableName;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="SqlSelect"/> class.
      /// </summary>
      public SqlSelect()
      {
         Fields = new SqlSelectFieldsCollection();
         Order = new List<FieldOrder>();
         GroupBy = new List<string>();
      }

      /// <summary>
      /// If true, the IF EXISTS statement will be at the start of the SELECT clause.
      /// This is useful only in special circumstances.
      /// </summary>
      public bool Exists { get; set; }

      /// <summary>
      /// Gets or sets the fields.
      /// </summary>
      /// <value>The fields.</value>
      public SqlSelectFieldsCollection Fields { get; private set; }

      /// <summary>
      /// Gets or sets the into table.
      /// </summary>
      /// <value>The into table.</value>
      public string IntoTable { get; set; }

      /// <summary>
      /// Gets or sets from.
      /// </summary>
      /// <value>From.</value>
      public string From { get; set; }

      /// <summary>
      /// Gets or sets the alias for FROM.
      /// </summary>
      public string FromAlias { get; set; }

      /// <summary>
      /// Gets the field order.
      /// </summary>
      /// <value>The field order.</value>
      public List<FieldOrder> Order { get; private set; }

      /// <summary>
      /// If true, GROUP BY statement will automatically be added for all selected fields.
      /// </summary>
      public bool AutoGroup { get; set; }

      /// <summary>
      /// Gets the field to group by.
      /// </summary>
      /// <value>The field to group by.</value>
      public List<string> GroupBy { get; private set; }

      /// <summary>
      /// True to include FOR XML RAW, TYPE at the end of the statement.
      /// </summary>
      public bool ForXml { get; set; }

      /// <summary>
      /// Gets or sets the having.
      /// </summary>
      /// <value>The having.</value>
      #region Having
      private SqlConditions having;
      public SqlConditions Having
      {
         // Created on first read, so reading Having never returns null unless null was assigned.
         get { return having ?? ( having = new SqlConditions( false ) ); }
         set
         {
            having = value;
            // Top is forced off on assignment so HAVING conditions never render a leading WHERE
            // keyword.
            if( having != null && having.Top )
               having.Top = false;
         }
      }
      #endregion

      /// <summary>
      /// Gets or sets a value indicating whether this <see cref="SqlSelect"/> is distinct.
      /// </summary>
      /// <value><c>true</c> if distinct; otherwise, <c>false</c>.</value>
      public bool Distinct { get; set; }

      /// <summary>
      /// Gets or sets the paging.
      /// </summary>
      /// <value>The paging.</value>
      #region Paging
      public PagingInfo Paging { get; set; }
      public bool IsPaging { get { return Paging != null && Paging.IsPaging; } }
      #endregion

      /// <summary>
      /// Gets or sets the CTE.
      /// </summary>
      /// <value>The CTE.</value>
      #region Cte
      public CteInfo Cte { get; set; }
      #endregion

      /// <summary>
      /// If set, the selections become a CROSS APPLY statement.
      /// </summary>
      public SqlFuncCall CrossApply { get; set; }

      #region Methods
      /// <summary>
      /// Sets the paging info.
      /// </summary>
      /// <param name="data">The data.</param>
      public void SetPagingInfo(PagingData data)
      {
         SetPagingInfo(data, PagingTableAlias, PagingRowAlias);
      }

      /// <summary>
      /// Sets the paging info.
      /// </summary>
      /// <param name="data">The data.</param>
      /// <param name="tableAlias">The table alias.</param>
      /// <param name="rowAlias">The row alias.</param>
      public void SetPagingInfo(PagingData data, string tableAlias, string rowAlias )
      {
         // Replaces any earlier paging setup; after this, IsPaging depends on PagingInfo.IsPaging.
         Paging = new PagingInfo( data, tableAlias, rowAlias );
      }

      /// <summary>
      /// Adds the field.
      /// </summary>
      /// <param name="field">The field.</param>
      /// <param name="alias">The alias.</param>
      public SqlSelectField AddField( string field, string alias = null )
      {
         return Fields.Add( field, alias );
      }

      /// <summary>
      /// Gets the names of the fields in the form "table.field".
      /// </summary>
      public List<string> GetFieldsToGroup()
      {
         // Fields whose CanGroup is false, such as aggregates, are left out of the automatic GROUP
         // BY list.
         return Fields.Where( f => f.CanGroup ).Select( f => f.GetProcessedField() ).ToList();
      }

      protected void AddGroupBy( StringBuilder builder, bool addGroupByKeyword )
      {
         if( builder == null )
            throw new System.ArgumentNullException( "builder" );

         List<string> groupBy;
         // With AutoGroup, the selected fields come first and explicit GroupBy entries follow. A
         // duplicate entry is written twice.
         if( AutoGroup )
         {
            groupBy = GetFieldsToGroup();
            if( GroupBy.Count > 0 )
               groupBy.AddRange( GroupBy );
         }
         else if( GroupBy.Count > 0 )
            groupBy = GroupBy;
         else
            groupBy = null;

         if( groupBy != null && groupBy.Count > 0 )
         {
            if( addGroupByKeyword )
            {
               builder.AppendLine();
               builder.Append( GroupByKeyword );
            }

            // Nothing is written when there is no grouping, including the GROUP BY keyword.
            groupBy.Join( ",", builder);
         }
      }

      [SuppressMessage( "Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "We throw exceptions here to easily detect problems in the application." )]
      public override string ToString()
      {
         return ToString( null );
      }

      [SuppressMessage( "Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "AutoGroup" )]
      [SuppressMessage( "Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "GroupBy" )]
      internal virtual string ToString( StringBuilder sb, Action insertPreSelectStatement = null )
      {
         if(sb == null)
            sb = new StringBuilder();

         // A SELECT with no fields is invalid SQL, so rendering fails early.
         if( Fields.Count == 0 )
            throw new System.ApplicationException( "The Fields list is empty" );

         if(insertPreSelectStatement != null)
         {
            if(Cte != null)
               throw new ApplicationException("Pre-SELECT statement is not supported inside of CTE.");

            // When paging, the pre-SELECT statement has to go after the CTE ends and before the
            // outer row select, so it is deferred to the paging branch.
            if(!IsPaging)
            {
               insertPreSelectStatement();
               sb.AppendLine();
            }
         }

         if(Exists)
         {
            if(Cte != null)
               throw new ApplicationException("CTE cannot be defined in the EXISTS SELECT clause.");
            // The EXISTS wrapper opened here is closed at the end of this method with THEN 1 ELSE
            // 0, so the statement returns a single 0 or 1 value.
            sb.Append("SELECT CASE WHEN (EXISTS(");
         }


         // For paging we need a CTE so that we can wrap the original select, and add ROW_NUMBER() to it
         if(IsPaging)
         {
            if(Cte != null)
               throw new ApplicationException("CTE cannot be defined in the SELECT clause when the paging is enabled.");
            // ROW_NUMBER() needs an ORDER BY, so paging without a sort order is rejected.
            if(Order.Count == 0)
               throw new ApplicationException("The paging clause must have the sort order set.");

            // The original query becomes the body of the paging CTE; the outer select that filters
            // rows is appended after CteEndStatement.
            Paging.Cte.AppendBegin(sb);
         }
         else if(Cte != null)
         {
            if(!StringUtility.IsNullOrEmpty(IntoTable))
               throw new ApplicationException("INTO table cannot be specified in a CTE clause.");
            Cte.AppendBegin(sb);
         }

         sb.Append( "SELECT " );

         // T-SQL wants DISTINCT before TOP.
         if( Distinct )
            sb.Append( "DISTINCT " );

         AppendTopClause( sb );

         // The row number column is appended after the user fields, so it is the last column of
         // the inner query.
         Fields.Join( ",", sb );

         if(IsPaging)
            Paging.AddRowNumber(sb, Order, Distinct);

         sb.AppendLine();

         if( !StringUtility.IsNullOrEmpty( IntoTable ) )
         {
            sb.Append( "INTO " );
            sb.Append( IntoTable );
            sb.AppendLine();
         }

         if( !StringUtility.IsNullOrEmpty( From ) )
         {
            sb.Append( FromKeyword );
            sb.Append( From );

            if( !StringUtility.IsNullOrEmpty( FromAlias ) )
            {
               sb.Append( " AS " );
               sb.Append( FromAlias );
            }
         }

         if( Joins.Count > 0 )
         {
            sb.AppendLine();
            // Each join goes on its own line.
            Joins.Join(" \r\n", sb);
         }

         if ( CrossApply != null )
         {
            sb.AppendLine();
            sb.AppendLine( "CROSS APPLY" );
            sb.AppendLine( CrossApply.ToString() );
         }


         // Where renders its own keyword and line break when it has conditions.
         sb.Append( Where );

         AddGroupBy(sb, true);

         if( Having.Count > 0 )
         {
            // HAVING is only allowed when some GROUP BY is produced.
            if( !AutoGroup && GroupBy.Count == 0 )
               throw new ApplicationException( "The HAVING clause needs AutoGroup or GroupBy set" );
            sb.AppendLine();
            sb.Append( "HAVING " );
            sb.Append( Having );
         }

         // Without paging, ORDER BY goes directly on the query. With paging, the order is used
         // only inside ROW_NUMBER().
         if(!IsPaging)
         {
            if(Order.Count > 0)
            {
               sb.AppendLine();
               sb.Append(OrderByKeyword);
               Order.Join(",", sb);
            }

            if(Cte != null)
               CteEndStatement.Append(sb);
         }
         else
         {
            CteEndStatement.Append(sb);

            if(insertPreSelectStatement != null)
            {
               insertPreSelectStatement();
               sb.AppendLine();
            }
            Paging.AddRowSelect(sb);
         }

         if(Exists)
            sb.AppendFormat(")) THEN {0} ELSE {1} END", SqlBoolCaseSelectField.TrueValue, SqlBoolCaseSelectField.FalseValue);

         if(ForXml)
         {
            // FOR XML is appended last, and it is rejected for EXISTS, paging, CTE or INTO output.
            if(Exists || IsPaging || Cte != null || !StringUtility.IsNullOrEmpty( IntoTable ))
               throw new NotSupportedException();
            sb.AppendLine();
            sb.AppendLine("FOR XML RAW, TYPE");
         }

         return sb.ToString();
      }

      public void RemoveField( SqlSelectField field )
      {
         Fields.Remove( field );
         // Order entries that refer to the removed field are dropped too, so ORDER BY never points
         // at a field that is gone.
         Order.RemoveAll( f =>
            {
               var sqlFieldOrder = f as SqlSelectFieldOrder;
               return sqlFieldOrder != null && sqlFieldOrder.SqlField == field;
            } );
      }

      /// <summary>
      /// Order entries that refer to the replaced field are pointed at the new one, keeping the
      /// sort.
      /// </summary>
      public void ReplaceField( int index, SqlSelectField field )
      {
         SqlSelectField oldField = Fields[ index ];
         Fields.RemoveAt( index );
         Fields.Insert( index, field );

         Order.ForEach( f =>
            {
               var sqlFieldOrder = f as SqlSelectFieldOrder;
               if( sqlFieldOrder != null && sqlFieldOrder.SqlField == oldField )
                  sqlFieldOrder.SqlField = field;
            } );
      }

      /// <summary>
      /// Converts the select
      /// </summary>
      public int? ConvertToSqlCount(int sourceCount)
      {
         if(Paging != null)
         {
            bool isPagingNeeded = Paging.IsPagingNeeded(sourceCount);
            if(!isPagingNeeded)
               return sourceCount;

            Paging = null;
         }

         Order.Clear();

         // A grouped or distinct query keeps its fields, so it returns one row per group or value and
         // the count is the number of rows.
         if(AutoGroup || GroupBy.Count > 0 || Having.Count > 0 || Distinct)
            return null;

         Fields.Clear();
         Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));

         return null;
      }

      /// <summary>
      /// When SqlSelect is used as a table source, the path through the columns will be
      /// validated and the results will be properly converted to the insert fields.
      /// </summary>
      public void SetAsTableSource(SqlInsert sqlInsert)
      {
         if (sqlInsert == null)
            throw new ArgumentNullException("sqlInsert");

         // When paging, the columns go into the inner select held by Paging, not into the outer
         // one.
         var fields = IsPaging ? Paging.Select.Fields : Fields;
         fields.Clear();

         foreach (var field in sqlInsert.Fields)
            fields.Add(field.Field);

         sqlInsert.TableSource = this;
      }
      #endregion
   }
}
