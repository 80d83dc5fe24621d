/*
 * Holds one WHEN branch of a CASE expression: a required condition and the non-empty text returned
 * when that condition matches.
 */
using System;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
    public class SqlCaseWhenClause : ICloneable<SqlCaseWhenClause>
    {
        public SqlCaseWhenClause(ISqlWhereClause condition, string value)
        {
            if (condition == null)
                throw new ArgumentNullException("condition", "condition is null.");
            if (StringUtility.IsNullOrEmpty(value))
                throw new ArgumentException("value is null or empty.", "value");
            Condition = condition;
            Value = value;
        }

        public ISqlWhereClause Condition { get; }

        public string Value { get; }

        /// <summary>
        /// Produces WHEN (condition) THEN (value), with both parts in parentheses. Value is
        /// inserted as SQL text, not as a parameter.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("WHEN (");
            sb.Append(Condition.ToString());
            sb.Append(") THEN (");
            sb.Append(Value);
            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// The new clause refers to the same Condition object that this clause holds.
        /// </summary>
        public virtual SqlCaseWhenClause Clone()
        {
            return new SqlCaseWhenClause(Condition, Value);
        }
    }
}
