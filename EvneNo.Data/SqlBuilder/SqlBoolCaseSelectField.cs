/*
 * Builds a CASE expression whose WHEN clauses added here all return 1 and whose ELSE value starts
 * as 0, cast to bit by default.
 */
using System;

namespace EvneNo.Data.SqlBuilder
{
    public class SqlBoolCaseSelectField : SqlCaseSelectField
    {
        public const int TrueValue = 1;
        public const int FalseValue = 0;

        public SqlBoolCaseSelectField(SqlBoolCaseSelectField field)
            : base(field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            CastAsBit = field.CastAsBit;
        }

        /// <summary>
        /// ElseValue starts as "0" so rows matching no WHEN give false, though a caller can still
        /// change it.
        /// </summary>
        public SqlBoolCaseSelectField(string alias = null, bool canGroup = true)
            : base(alias, canGroup)
        {
            ElseValue = FalseValue.ToString();
            CastAsBit = true;
        }

        public bool CastAsBit { get; set; }

        public void AddWhen(string field, SqlComparisonOperator compOperator)
        {
            AddWhen(new SqlCondition(field, compOperator));
        }

        public void AddWhen(string field, SqlComparisonOperator compOperator, ValueMode valueMode, object conditionValue)
        {
            this.AddWhen(new SqlCondition(field, compOperator, valueMode, conditionValue));
        }

        /// <summary>
        /// The condition-based AddWhen overloads end here, and the SqlConditions form does the same
        /// work. Each pairs its condition with the text "1".
        /// </summary>
        public void AddWhen(SqlCondition condition)
        {
            this.When.Add(new SqlCaseWhenClause(condition, TrueValue.ToString()));
        }

        public void AddWhen(SqlConditions conditions)
        {
            this.When.Add(new SqlCaseWhenClause(conditions, TrueValue.ToString()));
        }

        /// <summary>
        /// With CastAsBit true, the base CASE text is wrapped as CAST(... as bit). Setting it false
        /// keeps the plain integer result.
        /// </summary>
        public override string GetProcessedField()
        {
            if (!CastAsBit)
            {
                return base.GetProcessedField();
            }
            return $"CAST({base.GetProcessedField()} as bit)";
        }

        public override SqlSelectField Clone()
        {
            return new SqlBoolCaseSelectField(this);
        }
    }
}
