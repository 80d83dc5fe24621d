/*
 * Opens and runs SQLite databases through SimpleDbHelper, with a factory that prefers an ISQLiteDb
 * registered in the Unity container. Create checks the file, obtains an instance and then calls
 * Open, which builds the connection string and replaces Connection. ExecuteNonQuery and the
 * readers open that connection when they need it. Static helpers build connection strings, parse
 * stored date text and add typed parameters to commands.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using EvneNo.Data.SqlBuilder;
using EvneNo.Unity;
using Unity;
using Unity.Injection;

namespace EvneNo.Data
{
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Lite")]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Code Analysis bug.")]
    public class SQLiteDataHelper : SimpleDbHelper, ISQLiteDb
    {
        public const string Param = "?";

        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// mustExist adds a File.Exists check on path before anything else. Without it, the path is
        /// passed straight to Open.
        /// </summary>
        public static ISQLiteDb Create(string path, string key, bool readOnly, bool utf16 = false,
            bool mustExist = false)
        {
            if (mustExist && !File.Exists(path))
            {
                throw new FileNotFoundException(path);
            }

            // A registered ISQLiteDb wins, such as the one RegisterForUnity adds. A plain
            // SQLiteDataHelper is built only when TryResolve yields null.
            ISQLiteDb db = UnityContainerProvider.TryResolve<ISQLiteDb>() ?? Factory();

            db.Open(path, key, readOnly, utf16);
            return db;
        }

        private static ISQLiteDb Factory()
        {
            return new SQLiteDataHelper();
        }

        /// <summary>
        /// Registers Factory with the container, so later Create calls resolve a SQLiteDataHelper
        /// through Unity.
        /// </summary>
        public static void RegisterForUnity()
        {
            UnityContainerProvider.Instance.RegisterType<ISQLiteDb>(new InjectionFactory(c => Factory()));
        }

        protected SQLiteDataHelper()
        {
        }

        /// <summary>
        /// Takes utf16 before readOnly, the reverse of Open, and passes them to Open in Open's own
        /// order.
        /// </summary>
        protected SQLiteDataHelper(string path, string key, bool utf16, bool readOnly)
        {
            Open(path, key, readOnly, utf16);
        }

        /// <summary>
        /// Dispose runs before Connection is replaced, so the same helper can be pointed at another
        /// file. The new connection is only constructed here, not opened.
        /// </summary>
        public void Open(string path, string key, bool readOnly, bool utf16)
        {
            Dispose();
            Connection = new SQLiteConnection(CreateConnectionString(path, key, utf16, readOnly));
        }


        /// <summary>
        /// VACUUM rebuilds the SQLite database file to reclaim unused space.
        /// </summary>
        public void Compact()
        {
            ExecuteNonQuery(new SqlSimpleClause("VACUUM"));
        }

        public override DataRowReader CreateReader(EvneNo.Data.SqlBuilder.ISqlClause sql, CommandBehavior behavior = CommandBehavior.Default)
        {
            return new SQLiteRowReader(this, sql, behavior);
        }

        public override int ExecuteNonQuery(EvneNo.Data.SqlBuilder.ISqlClause sql)
        {
            // Opened here as the readers do, so a statement can run first on a new helper.
            OpenConnection();
            using (IDbCommand c = CreateCommand(sql))
            {
                return c.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Appends optional settings after the quoted data source in a fixed order. For example,
        /// path a.db, key k, readOnly true and utf16 false give data
        /// source="a.db";ReadOnly=true;Password="k". An empty or null key adds no Password entry.
        /// </summary>
        public static string CreateConnectionString(string path, string key, bool utf16, bool readOnly)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("filePath is null or empty.", "path");
            }

            var sb = new StringBuilder();
            sb.AppendFormat("data source=\"{0}\"", path);

            if (readOnly)
            {
                sb.Append(";ReadOnly=true");
            }

            if (!String.IsNullOrEmpty(key))
            {
                sb.AppendFormat(";Password=\"{0}\"", key);
            }

            if (utf16)
            {
                sb.Append(";UseUTF16Encoding=True");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Accepts only the yyyy-MM-dd HH:mm:ss layout, read with the invariant culture and with
        /// extra whitespace allowed. Null, empty or any other layout yields null instead of an
        /// exception.
        /// </summary>
        public static DateTime? ParseDate(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }

            DateTime d;
            if (!DateTime.TryParseExact(value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces,
                out d))
            {
                return null;
            }

            return d;
        }

        /// <summary>
        /// Creates an unnamed parameter of the given DbType with no value, adds it to the command
        /// and returns it so the caller can set Value. Its position in the collection follows the
        /// order of calls.
        /// </summary>
        public static SQLiteParameter AddParameter(IDbCommand command, DbType type)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            var p = new SQLiteParameter(type);
            command.Parameters.Add(p);
            return p;
        }
    }
}
