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

        void BeginTransaction(IsolationLevel level = IsolationLevel.ReadCommitted, bool commitOnDispose = false);

        void CommitTransaction(bool throwIfNone = true);

        void RollbackTransaction();

        IDbCommand CreateCommand();

        IDbCommand CreateCommand(ISqlClause sql);

        int ExecuteNonQuery(ISqlClause sql);

        DataRowReader CreateReader(ISqlClause sql, CommandBehavior behavior = CommandBehavior.Default);

        DataRowReader CreateReader(string spName, CommandBehavior behavior, params object[] parameters);

        DataRowReader CreateReader(string spName, params object[] parameters);
    }

    /// <summary>
    /// A SQLite database file (see SQLiteDataHelper).
    /// </summary>
    public interface ISQLiteDb : IBaseDb
    {
        void Open(string path, string key, bool readOnly, bool utf16);

        void Compact();
    }

    /// <summary>
    /// The command timeout and batch size the data helpers use (see DbSettingsProvider).
    /// </summary>
    public interface IDbSettingsProvider
    {
        int Timeout { get; }

        uint BatchSize { get; }
    }

    public enum DbObjectType
    {
        Table,
        View,
        StoredProcedure,
        ScalarFunction,
        InlineTableValuedFunction,
        MultiStatementTableValuedFunction
    }

    /// <summary>
    /// SQL Server error numbers that SqlHelper.IsSafeError treats as expected (connection loss,
    /// timeouts, deadlocks) rather than as faults of the code.
    /// </summary>
    public enum SqlErrorCode
    {
        Timeout = -2,
        Deadlock = 1205,
        CannotOpenDatabase = 4060,
        LoginFailed = 18456
    }
}
