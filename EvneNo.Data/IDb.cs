/*
 * Extends IBaseDb with SQL Server operations built on the Enterprise Library Database exposed by
 * Db. Scalar reads come in families by return type: object, a struct T, int and string, where the
 * N-prefixed names return a nullable type. Each family exists both for an ISqlClause and for a
 * stored procedure name with positional parameters. ExecuteNonQuery also gains an overload for a
 * ready IDbCommand.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using EvneNo.Data.SqlBuilder;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace EvneNo.Data
{
    /// <summary>
    /// A SQL Server database helper (see DbHelper).
    /// </summary>
    public interface IDb : IBaseDb, IDisposable
    {
        Database Db { get; }

        string Passphrase { get; }

        SqlConnectionStringBuilder CreateConnectionStringBuilder();

        DbCommand CreateStoredProcedureCommand(string storedProcedureName, params object[] parameterValues);

        object ExecuteScalar(ISqlClause sql);

        /// <summary>
        /// The struct constraint lets the N variant below return T? for the same T.
        /// </summary>
        T ExecuteScalar<T>(ISqlClause sql) where T : struct;

        T? ExecuteNScalar<T>(ISqlClause sql) where T : struct;

        int ExecuteIntScalar(ISqlClause sql);

        int? ExecuteNIntScalar(ISqlClause sql);

        string ExecuteNStringScalar(ISqlClause sql);

        int ExecuteNonQuery(IDbCommand command);

        object ExecuteStoredProcedureScalar(string spName, params object[] parameters);

        T ExecuteStoredProcedureScalar<T>(string spName, params object[] parameters) where T : struct;

        T? ExecuteStoredProcedureNScalar<T>(string spName, params object[] parameters) where T : struct;

        string ExecuteStoredProcedureNStringScalar(string spName, params object[] parameters);

        int ExecuteStoredProcedure(string spName, params object[] parameters);

        int ExecuteStoredProcedureWithReturnValue(string spName, params object[] parameters);

        int ExecuteStoredProcedureIntScalar(string spName, params object[] parameters);

        int? ExecuteStoredProcedureNIntScalar(string spName, params object[] parameters);

        void SetDeadlockPriority(int priority);

        /// <summary>
        /// isStop is an optional callback and transaction an optional isolation level; both may be
        /// left null.
        /// </summary>
        bool ExecuteInBatches(ISqlClause sql, Func<bool> isStop = null, IsolationLevel? transaction = null);

        int GetTotalCount(SqlSelect sql, int sourceCount);

        // DbHelper.OpenFileStream stays off the interface: SqlFileStream exists only on Windows,
        // and a member naming it would keep IDb and DbHelper from loading elsewhere.
    }
}
