/*
 * Represents a select column whose text is a function call. Grouping on it is allowed only when
 * the caller says so.
 */
using System;

namespace EvneNo.Data.SqlBuilder
{
    public class SqlSelectFuncField : SqlSelectField
    {
        private readonly bool canGroup;

        /// <summary>
        /// Calls Func.Clone() when a function is present, instead of sharing the original call
        /// object.
        /// </summary>
        private SqlSelectFuncField(SqlSelectFuncField field)
            : base(field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            canGroup = field.canGroup;
            if (field.Func != null)
                Func = field.Func.Clone();
        }

        /// <summary>
        /// Shorthand that sets an alias and keeps canGroup false.
        /// </summary>
        public SqlSelectFuncField(SqlFuncCall func, string alias)
            : this(func, false, alias)
        {
        }

        public SqlSelectFuncField(SqlFuncCall func, bool canGroup = false, string alias = null)
            : base(null, alias)
        {
            this.canGroup = canGroup;
            Func = func;
        }

        public SqlFuncCall Func
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the function call text. With Func null it falls back to the base field, which this
        /// class's public constructors set to null.
        /// </summary>
        public override string GetProcessedField()
        {
            return Func?.ToString() ?? base.GetProcessedField();
        }

        public override bool CanGroup
        {
            get { return this.canGroup; }
        }

        public override SqlSelectField Clone()
        {
            return new SqlSelectFuncField(this);
        }
    }
}
