/*
 * Fills a table-valued parameter from dictionaries keyed by column metadata, taking its columns
 * and type name from a DbTableType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.SqlServer.Server;

namespace EvneNo.Data.SqlBuilder
{
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class SqlDefinedDataTable : SqlDataTable<Dictionary<SqlMetaData, object>>
    {
        private readonly DbTableType tableType;

        public SqlDefinedDataTable(IList<Dictionary<SqlMetaData, object>> values, DbTableType tableType)
            : base(values)
        {
            if (tableType == null)
                throw new ArgumentNullException("tableType");

            this.tableType = tableType;
        }

        /// <summary>
        /// Columns come from tableType in its own order, and GetRecordValues follows that same
        /// order.
        /// </summary>
        protected override IEnumerable<SqlMetaData> CreateMetaData()
        {
            foreach (SqlMetaData meta in this.tableType.Columns)
            {
                yield return meta;
            }
        }

        /// <summary>
        /// A column missing from an item's dictionary yields null, so partial rows are allowed.
        /// Dictionary keys that are not among the columns are ignored.
        /// </summary>
        protected override IEnumerable<object> GetRecordValues(Dictionary<SqlMetaData, object> value)
        {
            foreach (SqlMetaData meta in this.tableType.Columns)
            {
                object val;
                yield return (value.TryGetValue(meta, out val) ? val : null);
            }
        }

        /// <summary>
        /// Any explicit type name throws InvalidOperationException, because the name always comes
        /// from tableType. If that name is null or empty, the base builds one from the column
        /// types.
        /// </summary>
        public override SqlTableVariable CreateStatements(string name, SqlStatementCollection statements,
            string tableVariableType = null)
        {
            if (tableVariableType != null)
                throw new InvalidOperationException();

            return base.CreateStatements(name, statements, this.tableType.TypeName);
        }
    }
}
