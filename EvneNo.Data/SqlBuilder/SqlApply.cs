/*
 * Builds the text of a SQL APPLY clause, used as an ISqlJoin, from a table expression, an apply
 * type and an optional alias. The constructor checks the type and table once. ToString then joins
 * the keyword, the table text and the alias. TableName and Alias can still be set after
 * construction without those checks.
 */
using System;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
    public class SqlApply : ISqlJoin
    {
        /// <summary>
        /// The function call's text is used as the applied table expression.
        /// </summary>
        public SqlApply(SqlFuncCall func, SqlApplyType type = SqlApplyType.Cross)
            : this(TypeHelper.ValidateNull(func).ToString(), type)
        {
        }

        public SqlApply(string table, SqlApplyType type = SqlApplyType.Cross)
        {
            // The type is checked before the table, so an undefined type with an empty table
            // raises ArgumentOutOfRangeException.
            if (!EnumUtility.IsDefined(type))
                throw new ArgumentOutOfRangeException("type");

            // An empty string is rejected just like null.
            if (String.IsNullOrEmpty(table))
                throw new ArgumentException("table is null or empty.", "table");

            TableName = table;
            Type = type;
        }

        /// <summary>
        /// The setter skips the constructor's check, so an empty value set here is written as
        /// nothing after APPLY.
        /// </summary>
        public string TableName
        {
            get;
            set;
        }

        public string Alias
        {
            get;
            set;
        }

        /// <summary>
        /// The type has no setter, so it is fixed at construction.
        /// </summary>
        public SqlApplyType Type
        {
            get;
        }

        /// <summary>
        /// Any type other than Outer is written as CROSS.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            switch (Type)
            {
                case SqlApplyType.Outer:
                    sb.Append("OUTER");
                    break;
                default:
                    sb.Append("CROSS");
                    break;
            }

            sb.Append(" APPLY ");

            sb.Append(TableName);

            // For example, Outer with TableName "dbo.F(1)" and Alias "x" gives "OUTER APPLY
            // dbo.F(1) AS x". With no alias, it stops after the table.
            if (!String.IsNullOrEmpty(Alias))
            {
                sb.Append(" AS ");
                sb.Append(Alias);
            }

            return sb.ToString();
        }
    }
}
