using System;
using System.Data;
using System.Data.SQLite;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>
    /// Represends an open database query.
    /// </summary>
    public class DbRowReader : DataRowReader
    {
        #region Fields

        /// <summary>
        /// Object for locking.
        /// </summary>
        private readonly object commandLocker = new object();

        /// <summary>
        /// Database command.
        /// </summary>
        private IDbCommand command;

        /// <summary>
        /// Deferred so ExecuteReader runs on first access to Reader, not at construction; created
        /// with isThreadSafe false, so first access must not race.
        /// </summary>
        private Lazy<IDataReader> readerCreator; 

        #endregion

        #region Constructors

        /// <summary>
        /// For internal use only
        /// </summary>
        protected DbRowReader() { }

        /// <summary>
        /// Initializes a new instance of the DataReader class.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sql"></param>
        /// <param name="behavior">A description of the results of the query and its effect on the database.</param>
        public DbRowReader(IBaseDb db, ISqlClause sql, CommandBehavior behavior = CommandBehavior.Default)
        {
            Init(db, sql, behavior);
        }

        internal DbRowReader(IBaseDb db, IDbCommand command, CommandBehavior behavior)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            if (command == null) 
                throw new ArgumentNullException("command");

            InitReader(db, command, behavior);
        }

        #endregion

        #region IDataReader Members

        /// <summary>
        /// Cancels an attempt to execute a SQL query to the server.
        /// </summary>
        public override void Cancel()
        {
            if (command == null)
                return;

            // Re-checked under the lock because Dispose may null the command between the outer
            // check and here; IsCanceled is set only when a live command is cancelled.
            lock (commandLocker)
            {
                if (command != null)
                {
                    IsCanceled = true;
                    command.Cancel();
                }
            }
        }

        /// <summary>
        /// Reading this never triggers execution, unlike Reader.
        /// </summary>
        protected bool ReaderCreated => readerCreator.IsValueCreated;

        public override IDataReader Reader => readerCreator?.Value;



        #endregion

        #region Methods

        public override void EnsureReader()
        {
            // Accessing Reader here forces the query to execute.
            if (Reader == null)
                throw new ApplicationException();

        }

        /// <summary>
        /// Initializes a new instance of the DataReader class.
        /// </summary>
        /// <param name="db">The database to which the query belongs.</param>
        /// <param name="sql">The query to be executed.</param>
        /// <param name="behavior">A description of the results of the query and its effect on the database.</param>
        protected void Init(IBaseDb db, ISqlClause sql, CommandBehavior behavior)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            if (sql == null)
                throw new ArgumentNullException("sql", "sql is null.");

         
            command = db.CreateCommand();
            command.CommandText = sql.ToString();
            command.CommandType = CommandType.Text;

            InitReader(db, command, behavior);
        }

        protected void InitReader(IBaseDb db, IDbCommand cmd, CommandBehavior behavior)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            if (cmd == null)
                throw new ArgumentNullException("cmd", "command is null.");
            
            command = cmd;
            // Opened eagerly here, before the reader exists, so a connection failure surfaces at
            // construction.
            db.OpenConnection();
            // The connection is already open when the lambda runs, so ExecuteReader sees an open
            // connection.
            readerCreator = new Lazy<IDataReader>(() =>
            {
                return cmd.ExecuteReader(behavior);
            }, false);
        }

        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(!disposing)  
                    return;

                // Only a reader that was actually created is disposed; touching Value here would
                // otherwise execute the query just to close it.
                if (readerCreator != null && readerCreator.IsValueCreated)
                {
                    readerCreator.Value.Dispose();
                    readerCreator = null;
                }

                // Checked under the same lock as Cancel, so a concurrent Cancel never calls into a
                // disposed command.
                if (command != null)
                    lock (commandLocker)

                        if (command != null)
                        {
                            command.Dispose();
                            command = null;
                        }
            }
            finally
            {
                // Runs even when disposing is false or a dispose above throws.
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
