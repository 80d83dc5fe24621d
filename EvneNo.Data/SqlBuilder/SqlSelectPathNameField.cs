namespace EvneNo.Data.SqlBuilder
{
    /// <summary>
    /// This is a field to be used in SELECT clauses for path names
    /// </summary>
    public class SqlSelectPathNameField : SqlSelectField
    {
        /// <summary>
        /// Selects a column with an optional table prefix and optional alias.
        /// </summary>
        /// <param name="field">The column to select.</param>
        /// <param name="alias">The optional alias of the column.</param>
        public SqlSelectPathNameField(string field, string alias = null) 
        : base(field, alias)
        {
        }

        /// <summary>
        /// Selects a column with an optional table prefix and optional alias.
        /// </summary>
        /// <param name="field">The existing select field to base this one on.</param>
        public SqlSelectPathNameField(SqlSelectField field) 
        : base(field)
        {
        }

        /// <summary>
        /// This will populate the Field property with a PathName() instance on it.
        /// </summary>
        /// <returns>The complete field string with the optional alias expression and table prefix expression.</returns>
        public override string GetProcessedField()
        {
            // PathName() is SQL Server's FILESTREAM method that returns the logical path of the
            // column's data, so it only works on a FILESTREAM column. It is appended after
            // whatever the base class renders.
            return base.GetProcessedField() + ".PathName()";
        }

        public override SqlSelectField Clone()
        {
            return new SqlSelectPathNameField(this);
        }
    }
}
