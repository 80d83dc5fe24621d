/*
 * Feeds a list of items to SQL Server as table-valued parameter rows, or writes them out as a
 * table variable filled by INSERT statements. Subclasses supply column metadata and turn each item
 * into column values in the same order. The metadata builds one SqlDataRecord, created on first
 * use and then shared. Enumeration reuses that record for every item, and CreateStatements uses
 * its field list to declare columns and choose a ValueMode per column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.SqlServer.Server;

namespace EvneNo.Data.SqlBuilder
{
    /// <summary>
    /// Wrapper for a table valued parameter.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public abstract class SqlDataTable<T> : ISqlDataTable
    {
        /// <summary>
        /// The list is kept by reference, so items added to it later show up in enumeration and in
        /// CreateStatements.
        /// </summary>
        private readonly IList<T> values;
        /// <summary>
        /// Created lazily from CreateMetaData and reused for every row, so CreateMetaData runs at
        /// most once per instance.
        /// </summary>
        private SqlDataRecord dataRecord;

        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "MetaData")]
        protected abstract IEnumerable<SqlMetaData> CreateMetaData();
        protected abstract IEnumerable<object> GetRecordValues(T value);

        protected SqlDataTable(IList<T> values)
        {
            if (values == null)
                throw new ArgumentNullException("values");

            this.values = values;
        }

        private void EnsureDataRecordInitialized()
        {
            if (this.dataRecord == null)
                this.dataRecord = new SqlDataRecord(this.CreateMetaData().ToArray());
        }

        /// <summary>
        /// Yields the same record object for every item, refilled in place, so a consumer must read
        /// each row before moving on. GetRecordValues must yield its values in metadata column
        /// order.
        /// </summary>
        public IEnumerator<SqlDataRecord> GetEnumerator()
        {
            this.EnsureDataRecordInitialized();

            foreach (T value in this.values)
            {
                int i = 0;
                foreach (object rValue in GetRecordValues(value))
                    this.dataRecord.SetValue(i++, rValue);
                yield return this.dataRecord;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Adds one table-variable statement, then one INSERT per item in list order, and returns
        /// the variable. When tableVariableType is null or empty, the type name is built from each
        /// column's DbType plus ValuesTable. For example, Int32 and String columns give
        /// Int32StringValuesTable.
        /// </summary>
        public virtual SqlTableVariable CreateStatements(string name, SqlStatementCollection statements,
            string tableVariableType = null)
        {
            if (statements == null)
                throw new ArgumentNullException("statements");

            this.EnsureDataRecordInitialized();
            var variable = new SqlTableVariable(name);

            var columnFields = new List<NameValuePair<ValueMode>>();

            bool addCreate;
            if (StringUtility.IsNullOrEmpty(tableVariableType))
            {
                addCreate = true;
                variable.TypeName = String.Empty;
            }
            else
            {
                addCreate = false;
                variable.TypeName = tableVariableType;
            }

            for (int i = 0; i < this.dataRecord.FieldCount; i++)
            {
                SqlMetaData meta = this.dataRecord.GetSqlMetaData(i);
                variable.Add(new SqlTableColumn(meta));
                if (addCreate)
                    variable.TypeName += meta.DbType;

                // Unicode text columns and uniqueidentifier get UnicodeString, non-Unicode text
                // gets String, and all other types are written Raw.
                ValueMode valueMode;
                switch (meta.SqlDbType)
                {
                    case SqlDbType.NChar:
                    case SqlDbType.NText:
                    case SqlDbType.NVarChar:
                    case SqlDbType.UniqueIdentifier:
                        valueMode = ValueMode.UnicodeString;
                        break;
                    case SqlDbType.Char:
                    case SqlDbType.Text:
                    case SqlDbType.VarChar:
                        valueMode = ValueMode.String;
                        break;
                    default:
                        valueMode = ValueMode.Raw;
                        break;
                }

                columnFields.Add(new NameValuePair<ValueMode>(meta.Name, valueMode));
            }

            if (addCreate)
                variable.TypeName += "ValuesTable";


            statements.Add(variable);

            // Values are matched to columns by position, so GetRecordValues must not yield more
            // values than there are columns.
            foreach (T recordValue in this.values)
            {
                var insert = new SqlInsert(variable.TableName);
                int i = 0;
                foreach (object value in GetRecordValues(recordValue))
                {
                    NameValuePair<ValueMode> column = columnFields[i++];
                    insert.AddField(column.Name, column.Value, value);
                }

                statements.Add(insert);
            }

            return variable;
        }
    }
}
