/*
 * Represents a select-list field written as a parenthesised SQL CASE expression, built from a list
 * of WHEN clauses and an ELSE value. The AddWhen overloads wrap a condition and a result value in
 * a SqlCaseWhenClause and append it to When. The clauses are written in the order they were added.
 * GetProcessedField needs at least one clause and a non-empty ElseValue. Whether the field can be
 * grouped is fixed when it is built, and Clone keeps it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
    public class SqlCaseSelectField : SqlSelectField
    {
        /// <summary>
        /// This value is what CanGroup reports. It is set only by the constructors.
        /// </summary>
        private readonly bool canGroup;

        public SqlCaseSelectField(SqlCaseSelectField field)
            : base(field)
        {
            if (field == null)
                throw new System.ArgumentNullException("field");

            ElseValue = field.ElseValue;
            // WHEN clauses are cloned, although each clone still shares its condition object with
            // the original.
            When = field.When.Select(c => c.Clone()).ToList();
            this.canGroup = field.canGroup;
        }

        /// <summary>
        /// The base field text is empty because GetProcessedField builds the whole text from When
        /// and ElseValue.
        /// </summary>
        public SqlCaseSelectField(string alias = null, bool canGroup = true)
            : base(string.Empty, alias)
        {
            When = new List<SqlCaseWhenClause>();
            this.canGroup = canGroup;
        }

        /// <summary>
        /// The list itself is mutable, so callers can add or remove clauses directly as well as
        /// through AddWhen.
        /// </summary>
        public List<SqlCaseWhenClause> When { get; }
        
        public string ElseValue { get; set; }

        public override bool CanGroup
        {
            get { return this.canGroup; }
        }

        public void AddWhen(string field, SqlComparisonOperator compOperator, string whenValue)
        {
            AddWhen(new SqlCondition(field, compOperator), whenValue);
        }

        public void AddWhen(string field, SqlComparisonOperator compOperator, ValueMode valueMode, object conditionValue, string whenValue)
        {
            AddWhen(new SqlCondition(field, compOperator, valueMode, conditionValue), whenValue);
        }

        public void AddWhen(ISqlWhereClause condition, string whenValue)
        {
            When.Add(new SqlCaseWhenClause(condition, whenValue));
        }

        /// <summary>
        /// Throws if there is no WHEN clause or if ElseValue is empty, so the ElseValue check below
        /// always passes.
        /// </summary>
        public override string GetProcessedField()
        {
            if (this.When.Count == 0)
                throw new System.ArgumentException("The When list cannot be empty.");

            if (string.IsNullOrEmpty(this.ElseValue))
                throw new System.ArgumentException("The ElseValue cannot be empty.");

            // For example, two clauses that render as W1 and W2 with ElseValue "0" give "(CASE W1
            // W2 ELSE (0) END)".
            var sb = new StringBuilder("(CASE");

            foreach (SqlCaseWhenClause w in this.When)
            {
                // The leading space separates each clause from CASE or from the clause before it.
                sb.Append(" ");
                sb.Append(w);
            }
            
            if (!StringUtility.IsNullOrEmpty(ElseValue))
            {
                sb.Append(" ELSE (");
                sb.Append(ElseValue);
                sb.Append(")");
            }
            
            sb.Append(" END)");

            return sb.ToString();
        }

        /// <summary>
        /// The copy constructor copies ElseValue and canGroup and rebuilds the When list.
        /// </summary>
        public override SqlSelectField Clone()
        {
            return new SqlCaseSelectField(this);
        }
    }
}
