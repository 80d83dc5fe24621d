/*
 * Wraps SQL Server query notifications for one table. A static Start and Stop pair switches the
 * process-wide listener on and off under a shared lock. Each instance subscribes a select over
 * chosen columns and subscribes again after every change. Initialize first checks that a
 * connection opens, then calls Start, and attaches the handler and begins listening only when
 * Initialized is true. Dispose clears the instance flag and calls the static Stop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    public class SqlDependencyHelper : IDisposable
    {
        public static bool Initialized { get; private set; }
        public event TypedEventHandler<SqlNotificationEventArgs> OnChange;
        public DbTable Table { get; private set; }
        public List<string> Fields { get; private set; }
        private bool notificationsInitialized;
        /// <summary>
        /// Start and Stop both lock on this, so changes to Initialized happen one thread at a time.
        /// </summary>
        private static readonly object initializationLocker = new object();

        public static void Start()
        {
            // Checked once without the lock for speed and again inside it, so two racing callers
            // cannot both run SqlDependency.Start.
            if (Initialized)
                return;
            lock (initializationLocker)
            {
                if (Initialized)
                    return;
                try
                {
                    using (IDb db = DbHelper.Create())
                    {
                        // The return value of SqlDependency.Start becomes the flag; any exception
                        // is logged and leaves the flag false.
                        Initialized = SqlDependency.Start(db.Connection.ConnectionString);
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelper.LogException(e, null);
                    Initialized = false;
                }
            }
        }

        public void StartListening(DbTable dbTable, List<string> tableFields)
        {
            Table = dbTable;
            Fields = tableFields;
            StartListening();
        }

        private void StartListening()
        {
            SqlDependency dependency = CreateCommandDependency(Table, Fields);
            dependency.OnChange += SqlDependencyOnChange;
        }

        private void SqlDependencyOnChange(object sender, SqlNotificationEventArgs e)
        {
            // A SqlDependency fires only once, so the handler detaches from the spent one. Unless
            // the event is a Subscribe report, it registers a fresh dependency before raising
            // OnChange.
            SqlDependency dependency = (SqlDependency) sender;
            dependency.OnChange -= SqlDependencyOnChange;
            if (e.Type != SqlNotificationType.Subscribe)
                StartListening();
            OnChange.Call(e);
        }

        public static SqlDependency CreateCommandDependency(DbTable dbTable, List<string> tableFields)
        {
            SqlDependency dependency = null;
            // The callback runs inside CreateCommand before the command executes, so the
            // dependency is bound to the command and the captured local is set by the time this
            // returns.
            CreateCommand(dbTable, tableFields, (command) =>
            {
                dependency = new SqlDependency(command);
            });
            return dependency;
        }

        public static void CreateCommand(DbTable dbTable, List<string> tableFields, Action<SqlCommand> action)
        {
            if (dbTable == null)
                throw new ArgumentNullException(nameof(dbTable));
            if (tableFields == null)
                throw new ArgumentNullException(nameof(tableFields));
            SqlConnection.ClearAllPools();
            using (IDb db = DbHelper.Create())
            {
                // Builds a select over dbo plus the table name, adding each listed column with a
                // null second argument; fields Id and Name give a select of those two columns.
                SqlSelect selectStatement = new SqlSelect($"dbo.{dbTable.TableName}");
                foreach (string s in tableFields)
                {
                    selectStatement.AddField(s, null);
                }
                using (IDbCommand command = db.CreateCommand(selectStatement))
                {
                    // The action sees the command before the connection opens. The reader is
                    // opened and disposed at once, and that execution registers the query for
                    // notification.
                    action?.Invoke((SqlCommand) command);
                    db.OpenConnection();
                    using (command.ExecuteReader())
                    {
                    }
                }
            }
        }

        public bool Initialize(TypedEventHandler<SqlNotificationEventArgs> handler, DbTable dbTable, List<string> tableFields)
        {
            // A later call on an already initialized instance returns true without adding the new
            // handler.
            if (notificationsInitialized)
                return true;
            using (IDb db = DbHelper.Create())
            {
                try
                {
                    // If the connection cannot open, the method returns false before the shared
                    // listener is touched.
                    db.Connection.Open();
                }
                catch (SqlException)
                {
                    return false;
                }
            }
            Start();
            if (Initialized)
            {
                OnChange += handler;
                StartListening(dbTable, tableFields);
                notificationsInitialized = true;
                return true;
            }
            return false;
        }

        public static void Stop()
        {
            // Uses the same double check as Start; the finally clears Initialized even when
            // SqlDependency.Stop throws.
            if (!Initialized)
                return;
            lock (initializationLocker)
            {
                if (!Initialized)
                    return;
                try
                {
                    using (IDb db = DbHelper.Create())
                    {
                        SqlDependency.Stop(db.Connection.ConnectionString);
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelper.LogException(e, null);
                }
                finally
                {
                    Initialized = false;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Resets this instance so Initialize can run again, then stops the shared listener,
            // which ends notifications for every instance.
            notificationsInitialized = false;
            Stop();
        }
    }
}
