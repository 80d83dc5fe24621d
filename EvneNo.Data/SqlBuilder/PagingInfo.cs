/*
 * Builds the parts of a paged query that numbers rows inside a common table expression and then
 * selects one page of them by row number. The constructor records the CTE alias and the row-number
 * alias, and prepares an outer SELECT that filters and sorts on the row-number column.
 * AddRowNumber writes that column into the inner query, and AddRowSelect writes the outer SELECT
 * that reads from the CTE.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
    public class PagingInfo : PagingData
    {
        /// <summary>
        /// Turns a zero-based Start and a Limit into an inclusive one-based row range. For example,
        /// Start 20 and Limit 10 give BETWEEN 21 AND 30, which matches row numbers that begin at 1.
        /// </summary>
        public static SqlCondition CreateCondition(PagingData data, string field)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            return new SqlCondition(field, SqlComparisonOperator.Between, ValueMode.Raw, data.Start + 1,
                data.Start + data.Limit);
        }


        public PagingInfo(PagingData data, string tableAlias, string rowAlias)
            : base(data)
        {
            if (String.IsNullOrEmpty(tableAlias))
                throw new ArgumentException("tableAlias is null or empty.", "tableAlias");
            if (String.IsNullOrEmpty(rowAlias))
                throw new ArgumentException("rowAlias is null or empty.", "rowAlias");

            Cte = new CteInfo(tableAlias);
            RowAlias = rowAlias;
            ResetSelect();
        }

        public string RowAlias
        {
            get;
        }

        public CteInfo Cte
        {
            get;
        }

        public SqlSelect Select
        {
            get;
            private set;
        }

        public void AddField(SqlSelectField field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            this.Select.Fields.Add(field);
        }

        public SqlSelectField AddField(string field, string alias = null)
        {
            return this.Select.Fields.Add(field, alias);
        }

        /// <summary>
        /// The condition captures Start and Limit as numbers at this moment, so changing them later
        /// has no effect on Select until ResetSelect runs again. Each call also discards any fields
        /// already added.
        /// </summary>
        public void ResetSelect()
        {
            this.Select = new SqlSelect();
            this.Select.Where.Add(CreateCondition(this, this.RowAlias));

            this.Select.Order.Add(new FieldOrder(RowAlias));
        }

        /// <summary>
        /// Writes a comma first, so it must follow at least one other select field. denseRank
        /// replaces the field's ranking function with DENSE_RANK, which gives tied rows the same
        /// number.
        /// </summary>
        internal void AddRowNumber(StringBuilder sb, List<FieldOrder> order, bool denseRank = false)
        {
            if (sb == null)
                throw new ArgumentNullException("sb");

            sb.Append(", ");
            var field = new SqlRowNumberSelectField(order, RowAlias);
            if (denseRank)
                field.RankingFunction = "DENSE_RANK";
            sb.Append(field);
        }

        /// <summary>
        /// With no fields chosen, the outer query selects *. From is set to the CTE alias on each
        /// call, and the SELECT starts on a new line after the CTE text.
        /// </summary>
        internal void AddRowSelect(StringBuilder sb)
        {
            if (Select.Fields.Count == 0)
            {
                Select.Fields.Add("*");
            }

            Select.From = Cte.Alias;

            sb.AppendLine();
            sb.Append(Select);
        }
    }
}
