using System;
using System.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>
    /// Represends an open database query.
    /// </summary>
    public class RowReader : DbRowReader
    {
        private IBaseDb db;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DataReader class.
        /// </summary>
        internal RowReader(IBaseDb db, ISqlClause sql, CommandBehavior behavior = CommandBehavior.Default)
        {
            if (db == null)
                throw new ArgumentNullException("db", "db is null.");

            // Must run before Init, because Init opens the connection and prepares the command.
            InitRowReader(db, behavior);
            
            Init(db, sql, behavior);
        }

        internal RowReader(IBaseDb db, IDbCommand command, CommandBehavior behavior) 
            : base(db, command, behavior)
        {
            InitRowReader(db, behavior);
        }

        private void InitRowReader(IBaseDb baseDb, CommandBehavior behavior)
        {
            // Only Default behavior keeps the database, so result-set draining on dispose applies
            // only then.
            this.db = behavior != CommandBehavior.Default ? null : baseDb;
        }

        #endregion

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                if (db != null)
                {
                    // Close reader if it is open
                    if (ReaderCreated && !Reader.IsClosed)
                    {
                        // If it is not in transaction
                        // or if it is in transaction but connection is open
                        if (db.Transaction == null || db.Transaction.Connection != null)
                        {
                            // Skipped while an exception is propagating, so draining cannot throw
                            // over the original error, and for a cancelled reader, whose
                            // NextResult throws.
                            if (!TypeHelper.IsInException() && !IsCanceled)
                            {
                                // Each NextResult call advances past one remaining result set
                                // until none are left, before the base class disposes the reader.
                                do
                                {
                                    ;
                                } while (NextResult());
                            }
                        }
                    }
                    
                }
            }           
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
