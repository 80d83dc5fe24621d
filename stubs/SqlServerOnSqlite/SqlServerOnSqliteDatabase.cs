// Stand-in for SQL Server: an Enterprise Library Data Database whose connections reach a SQLite file (System.Data.SQLite).
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace SqlServerOnSqlite
{
    /// <summary>
    /// The connection string names the SQLite file ("Data Source=path"). Each connection opens an
    /// empty in-memory main database and attaches the file as schema dbo, so both [dbo].[Table] and
    /// Table resolve to it; DATALENGTH, MONTH and YEAR are added as functions.
    /// </summary>
    public class SqlServerOnSqliteDatabase : Database
    {
        public SqlServerOnSqliteDatabase(string connectionString)
            : base(connectionString, SQLiteFactory.Instance)
        {
        }

        public override DbConnection CreateConnection()
        {
            var file = new SQLiteConnectionStringBuilder(ConnectionString).DataSource;
            var connection = new SQLiteConnection("Data Source=:memory:");
            connection.StateChange += (sender, e) =>
            {
                if (e.CurrentState != ConnectionState.Open)
                    return;
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "ATTACH DATABASE @file AS dbo";
                    command.Parameters.AddWithValue("@file", file);
                    command.ExecuteNonQuery();
                }
                Bind(connection, "DATALENGTH", value => value is byte[] bytes ? bytes.Length : value is string text ? Encoding.Unicode.GetByteCount(text) : sizeof(long));
                Bind(connection, "MONTH", value => Convert.ToDateTime(value, CultureInfo.InvariantCulture).Month);
                Bind(connection, "YEAR", value => Convert.ToDateTime(value, CultureInfo.InvariantCulture).Year);
            };
            return connection;
        }

        protected override void DeriveParameters(DbCommand discoveryCommand)
        {
            throw new NotSupportedException("SQLite has no stored procedures.");
        }

        /// <summary>A one-argument scalar function; NULL gives NULL as in T-SQL.</summary>
        static void Bind(SQLiteConnection connection, string name, Func<object, object> function)
        {
            connection.BindFunction(new SQLiteFunctionAttribute(name, 1, FunctionType.Scalar),
                new SQLiteDelegateFunction(new SQLiteInvokeDelegate((functionName, args) => args[0] == null || args[0] is DBNull ? DBNull.Value : function(args[0])), null));
        }
    }
}
