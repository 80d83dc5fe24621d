/*
 * Wraps a FILESTREAM stream from DbHelper.OpenFileStream; when disposed, it ends the transaction
 * of the helper it was given, committing it if a stream was opened and rolling it back if none
 * was.
 */
namespace EvneNo.Data
{
    using System.IO;

    /// <summary>Represents SQL file stream.</summary>
    public sealed class SqlFileProxyStream : ProxyStream<Stream>
    {
        /// <summary>
        /// Null when the caller already owned the transaction, so disposal then leaves that
        /// transaction alone.
        /// </summary>
        readonly IDb db;

        internal SqlFileProxyStream(Stream stream, IDb db)
        {
            if (stream != null)
                Stream = stream;

            this.db = db;
        }

        /// <summary>Gets whether stream was opened.</summary>
        /// <value><c>true</c> if stream successfully created for existing BLOB object.</value>
        public bool Existing => Stream != null;

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            try {
                base.Dispose(disposing);
            } finally {
                // Sits in finally so the transaction still ends even if disposing the base stream
                // throws.
                if (disposing) {
                    if (db?.Transaction != null) {
                        if (Existing)
                            db.CommitTransaction(false);
                        else 
                            db.RollbackTransaction();
                    }
                }
            }
        }
    }
}
