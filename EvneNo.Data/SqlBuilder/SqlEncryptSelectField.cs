namespace EvneNo.Data.SqlBuilder
{
    public class SqlEncryptSelectField : SqlCryptSelectField
    {
        /// <summary>
        /// Copy constructor used by Clone.
        /// </summary>
        public SqlEncryptSelectField(SqlEncryptSelectField field) : base(field)
        {
        }
        
        public SqlEncryptSelectField(string field, string alias = null) : base(field, alias)
        {}

        /// <summary>
        /// Falls back to the database password when Password is null; the password is escaped so
        /// braces survive use as a format string. The {0} placeholder goes in raw, so the column's
        /// value is encrypted.
        /// </summary>
        protected override string Wrapper => SqlHelper.GetEncryptField(new SqlSimpleClause("{0}"),
            StringUtility.ReplaceForFormat(Password ?? DbHelper.DatabasePassword));


        public override SqlSelectField Clone()
        {
            return new SqlEncryptSelectField(this);
        }
    }
}
