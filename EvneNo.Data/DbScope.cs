/*
 * Gives callers a database handle and a connected SQL Server management connection with
 * deterministic cleanup. DbScope either uses the IDb it is given or creates one through
 * DbHelper.Create when given null, and disposes it only in the second case.
 * ServerConnectionContext wraps the IDb's connection, which must be a SqlConnection, in an SMO
 * ServerConnection, connects during construction and disconnects on dispose, and converts
 * implicitly to ServerConnection. Defining CODE_ANALYSIS makes the SuppressMessage attributes take
 * effect, since they are conditional on that symbol.
 */
#define CODE_ANALYSIS

using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.SqlServer.Management.Common;

namespace EvneNo.Data
{
    public class DbScope : IDisposable
    {
        #region Construciton

        /// <summary>
        /// True only when this scope created Db itself, so a caller-supplied IDb is never disposed
        /// here.
        /// </summary>
        private readonly bool dispose;

        public DbScope(IDb db)
        {
            if(db == null)
            {
                Db = DbHelper.Create();
                dispose = true;
            }
            else
                Db = db;
        }

        #endregion Construciton

        #region Properities

        public IDb Db { get; private set; }

        #endregion Properities

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(!disposing)
                return;

            // Db is set to null after disposal so a second Dispose call does nothing.
            if(dispose && Db != null)
            {
                Db.Dispose();
                Db = null;
            }
        }

        #endregion IDisposable implementation
    }

    public class ServerConnectionContext : IDisposable
    {
        #region Construction

        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "CA bug, otherwise CA1062 is thrown.")]
        [SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates", Justification = "Not needed.")]
        public static implicit operator ServerConnection(ServerConnectionContext context)
        {
            // Throws instead of returning null so a null context never quietly becomes a null
            // connection.
            if(context == null)
                throw new ArgumentNullException("context");

            return context.Connection;
        }

        public ServerConnectionContext(IDb db)
        {
            if(db == null)
                throw new ArgumentNullException("db");

            ConnectionStringBuilder = db.CreateConnectionStringBuilder();
            // The explicit cast throws InvalidCastException when db.Connection is some other
            // connection type.
            Connection = new ServerConnection((System.Data.SqlClient.SqlConnection)db.Connection);

            try
            {
                Connection.Connect();
            }
            catch(Exception)
            {
                // A failed constructor returns no object for the caller to dispose, so the
                // connection is released here before rethrowing.
                Disconnect();
                throw;
            }
        }

        #endregion Construction

        #region Properties

        public ServerConnection Connection { get; private set; }
        public System.Data.SqlClient.SqlConnectionStringBuilder ConnectionStringBuilder { get; }
        /// <summary>
        /// Both values come from the builder made at construction, not from the live connection.
        /// </summary>
        public string ServerInstance { get { return ConnectionStringBuilder.DataSource; } }
        public string DatabaseName { get { return ConnectionStringBuilder.InitialCatalog; } }

        #endregion Properties

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(!disposing)
                return;

            Disconnect();
        }

        #endregion IDisposable implementation

        #region Private methods

        private void Disconnect()
        {
            // Connection is null after an earlier Disconnect, so repeated calls do nothing.
            if(Connection == null)
                return;

            Connection.Disconnect();
            Connection = null;
        }

        #endregion Private methods
    }
}
