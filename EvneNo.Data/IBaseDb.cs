/*
 * Declares the connection, transaction and command operations shared by the SQL Server contract
 * IDb and the SQLite contract ISQLiteDb, both of which extend it.
 */
using System;
using System.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>
    /// A database connection with its transaction, commands and readers (see SimpleDbHelper).
    /// </summary>
    public interface IBaseDb : IDisposable
    {
        int CommandTimeout { get; set; }

        IDbConnection Connection { get; }

        IDbTransaction Transaction { get; }

        bool CommitOnDispose { get; set; }

        void OpenConnection();

        /// <summary>
        /// The isolation level defaults to ReadCommitted and commitOnDispose defaults to false.
        /// </summary>
        void BeginTransaction(IsolationLevel level = IsolationLevel.ReadCommitted, bool commitOnDispose = false);

        void CommitTransaction(bool throwIfNone = true);

        void RollbackTransaction();

        IDbCommand CreateCommand();

        IDbCommand CreateCommand(ISqlClause sql);

        int ExecuteNonQuery(ISqlClause sql);

        /// <summary>
        /// Reads come either from a built ISqlClause or from a stored procedure name with
        /// positional parameter values.
        /// </summary>
        DataRowReader CreateReader(ISqlClause sql, CommandBehavior behavior = CommandBehavior.Default);

        DataRowReader CreateReader(string spName, CommandBehavior behavior, params object[] parameters);

        DataRowReader CreateReader(string spName, params object[] parameters);
    }
}
