/*
 * Represents a select field wrapped in an aggregate function such as COUNT or SUM, optionally with
 * DISTINCT. Its Wrapper property yields a format string for SqlSelectFieldWrapper, and the field
 * reports that it cannot be grouped on.
 */
using System;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
    public class SqlAggregateField : SqlSelectFieldWrapper
    {
        private SqlAggregationType type;

        /// <summary>
        /// Copies Type and Distinct on top of what the base copy takes, so Clone keeps both.
        /// </summary>
        public SqlAggregateField(SqlAggregateField field)
            : base(field)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            this.Type = field.Type;
            this.Distinct = field.Distinct;
        }

        public SqlAggregateField(string field, SqlAggregationType type, string alias)
            : base(field, alias)
        {
            if (!EnumUtility.IsDefined(type))
                throw new ArgumentOutOfRangeException("type");

            Type = type;
        }

        /// <summary>
        /// This form has no explicit check, but the Type setter rejects undefined values, so every
        /// constructor is still guarded.
        /// </summary>
        public SqlAggregateField(string field, SqlAggregationType type)
            : base(field, null)
        {
            Type = type;
        }

        /// <summary>
        /// An aggregate cannot be a GROUP BY item, so this is always false.
        /// </summary>
        public override bool CanGroup
        {
            get { return false; }
        }

        public SqlAggregationType Type
        {
            get { return this.type; }
            private set
            {
                if (!EnumUtility.IsDefined(value))
                    throw new ArgumentOutOfRangeException("value");
                this.type = value;
            }
        }

        public bool Distinct { get; set; }

        /// <summary>
        /// Built on each read from the current type and Distinct. For example, Sum with Distinct
        /// gives SUM(DISTINCT {0}), and Count without it gives COUNT({0}). The {0} slot is left for
        /// the field text.
        /// </summary>
        protected override string Wrapper
        {
            get
            {
                var sb = new StringBuilder();
                switch (this.type)
                {
                    case SqlAggregationType.Count:
                        sb.Append("COUNT");
                        break;
                    case SqlAggregationType.Sum:
                        sb.Append("SUM");
                        break;
                    case SqlAggregationType.Max:
                        sb.Append("MAX");
                        break;
                    case SqlAggregationType.Min:
                        sb.Append("MIN");
                        break;
                    case SqlAggregationType.Avg:
                        sb.Append("AVG");
                        break;
                    default:
                        throw new NotSupportedException("The aggregate type is unknown.");
                }

                sb.Append("(");
                if (this.Distinct)
                    sb.Append("DISTINCT ");
                sb.Append("{0})");
                return sb.ToString();
            }
        }

        public override SqlSelectField Clone()
        {
            return new SqlAggregateField(this);
        }
    }
}
