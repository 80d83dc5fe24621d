/*
 * Builds a table's SQL name once from the subclass's RawTableName via SqlHelper.GetSafeName, then
 * caches it for later reads and ToString.
 */
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    public abstract class DbTable
    {
        private string tableName;

        public abstract string RawTableName { get; }

        public SqlFieldName GetFieldName(string field) => new SqlFieldName(this, field);

        /// <summary>
        /// After the first read, RawTableName is not consulted again, so later changes to it are
        /// not reflected.
        /// </summary>
        public string TableName => tableName ?? (tableName = SqlHelper.GetSafeName(RawTableName));

        public override string ToString() { return TableName; }

    }
}
