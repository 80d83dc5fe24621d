using static Unity.UnityContainerExtensions;
using Unity.Injection;

namespace EvneNo.Data
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Config;
    using Microsoft.Practices.EnterpriseLibrary.Common;
    using Microsoft.Practices.EnterpriseLibrary.Data;
    using Microsoft.Practices.EnterpriseLibrary.Data.Configuration;
    using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
    using SqlBuilder;
    using Unity;

    /// <summary>Database helper.</summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Code Analysis bug.")]
    public class DbHelper : SimpleDbHelper, IDb
    {
        /// <summary>Configuration detector (helps to reset database password when configuration is changed).</summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "We only need to create the instance and keep the reference to it.")]
        static readonly ConfigurationUnityRegistrationDetector detector = new ConfigurationUnityRegistrationDetector();

#region Core
        private const string PrivateKeyName = "IdfConsoleDatabasePassword";

        /// <summary>Database password application key name.</summary>
        public const string DatabasePasswordAppKey = "DatabasePassword";

        /// <summary>Default database connection string name.</summary>
        public const string DefaultDatabaseKey = "IdfMCDatabase";

        /// <summary>Remote node database connection string name.</summary>
        public const string RemoteNodeDatabaseKey = "IdfMCRemoteNodeDatabase";

        /// <summary>Initial catalog keyword.</summary>
        public const string InitialCatalogKeyword = "Initial Catalog";

        /// <summary>Decrypts database password.</summary>
        /// <param name="encryptedPassword">Encripted database password.</param>
        /// <returns>Decrypted database password.</returns>
        /// <exception cref="CryptographicException">An error occurred during password decripion.</exception>
        public static string DecryptDatabasePassword(string encryptedPassword)
        {
            // Null or empty input yields null rather than an empty string, which DatabasePassword
            // treats as "not set".
            if (StringUtility.IsNullOrEmpty(encryptedPassword))
                return null;

            var data = Convert.FromBase64String(encryptedPassword);
            // The key container named by PrivateKeyName must be the same one used for encryption,
            // or Decrypt throws CryptographicException.
            using (var rsa = CreateDatabasePasswordRsa())
                data = rsa.Decrypt(data, false);

            return Encoding.UTF8.GetString(data);
        }

        /// <summary>Encrypts database password.</summary>
        /// <param name="password">A database password to encrypt.</param>
        /// <returns>Encrypted database password.</returns>
        public static string EncryptDatabasePassword(string password)
        {
            if (StringUtility.IsNullOrEmpty(password))
                return null;

            var data = Encoding.UTF8.GetBytes(password);
            // PKCS#1 v1.5 padding (false) limits the password to the key size in bytes minus 11; a
            // 2048-bit key allows at most 245 UTF-8 bytes.
            using (var rsa = CreateDatabasePasswordRsa())
                data = rsa.Encrypt(data, false);

            return Convert.ToBase64String(data);
        }

        /// <summary>Creates an rsa provider used to encryption database password.</summary>
        /// <param name="updateParams">Additional parameters.</param>
        /// <returns>A newly created rsa provider instance.</returns>
        public static RSACryptoServiceProvider CreateDatabasePasswordRsa(Action<CspParameters> updateParams = null)
        {
            return EncryptionHelper.CreateRsaCryptoServiceProvider(PrivateKeyName, updateParams);
        }

        static volatile string databasePassword;
        static readonly object databasePasswordLocker = new object();

        /// <summary>Gets database password.</summary>
        /// <value>Database password or <c>null</c> if this value has not been set in <c>appSettings</c> section of <strong>EvneNo.config</strong>.</value>
        public static string DatabasePassword
        {
            get
            {
                string result;
                // The volatile read lets callers skip the lock once a value is cached; a null
                // result is never cached, so a missing setting is retried on every call.
                if ((result = databasePassword) != null)
                    return result;

                lock (databasePasswordLocker)
                {
                    // This is checked again under the lock so that concurrent first readers
                    // decrypt only once.
                    return databasePassword
                        ?? (databasePassword = DecryptDatabasePassword(ConfigHelper.GetAppSettingsValue(DatabasePasswordAppKey, false)));
                }
            }
        }

        public static string ApplicationName
        {
            get;
            set;
        }

        /// <summary>Checks whether column exists in a table.</summary>
        /// <param name="db">Database instance.</param>
        /// <param name="tableName">A table name that may contain a column to check.</param>
        /// <param name="columnName">A column name to check in the table.</param>
        /// <returns>true if the table contains the column; otherwise, false.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="db"/> is <c>null</c>.</exception>
        public static bool ColumnExists(IDb db, string tableName, string columnName)
        {
            if (db == null)
                throw new ArgumentNullException("db");

            // The names are embedded as N'...' literals, so quotes are doubled first; OBJECT_ID
            // returns NULL for an unknown table, giving false rather than an error.
            return db.ExecuteScalar<bool>(
                new SqlSimpleClause(
                    string.Format(
                        "SELECT CASE WHEN EXISTS(SELECT * FROM sys.columns WHERE object_id = OBJECT_ID(N'{0}') AND Name = N'{1}') THEN CAST(1 as bit) ELSE CAST (0 as bit) END",
                        EscapeSqlLiteral(tableName),
                        EscapeSqlLiteral(columnName)
                    )
                )
            );
        }

        static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>Creates database.</summary>
        /// <param name="name">The name of connection string settings.</param>
        /// <returns>A database instance or null if <paramref name="name"/> is not found in appropriate section.</returns>
        public static Database CreateDatabase(string name = null)
        {
            var configSource = ConfigHelper.CommonSource;
            var section = configSource?.GetSection("connectionStrings") as ConnectionStringsSection;
            if (section == null)
                return null;

            var configurationSection = configSource.GetSection(DatabaseSettings.SectionName) as DatabaseSettings;
            if (configurationSection == null)
                return null;

            // An empty name falls back to dataConfiguration's defaultDatabase.
            if (StringUtility.IsNullOrEmpty(name))
                name = configurationSection.DefaultDatabase;

            foreach (ConnectionStringSettings settings in section.ConnectionStrings)
            {
                // The comparison is ordinal and case-sensitive; the first matching entry wins, and
                // if it has no provider mapping, null is returned without checking later entries.
                if (settings.Name != name) 
                    continue;

                // Look up the provider mappings
                var providerMapping = configurationSection.ProviderMappings.Get(settings.ProviderName);
                if (providerMapping == null) // no mapping for this provider
                    return null;

                // Create the db instance 
                return (Database)Activator.CreateInstance(providerMapping.DatabaseType, settings.ConnectionString);
            }

            return null;
        }

        /// <summary>Creates database helper instance.</summary>
        /// <returns>A newly created database helper.</returns>
        public static IDb Create()
        {
            return UnityContainerProvider.Resolve<IDb>();
        }

        /// <summary>Creates database helper instance for remote node.</summary>
        /// <param name="commandTimeout">Command timeout in seconds.</param>
        /// <returns>A newly created database helper.</returns>
        public static IDb CreateRemote(int? commandTimeout = null)
        {
            using (var db = new Disposer<IDb>()) {
                // The Disposer releases the helper if setting CommandTimeout throws; Detach hands
                // ownership to the caller on success.
                db.Object = new DbHelper(CreateDatabase(RemoteNodeDatabaseKey), DatabasePassword);
                // A null timeout falls back to DefaultCommandTimeout instead of the database
                // default.
                db.Object.CommandTimeout = commandTimeout ?? DefaultCommandTimeout;
                return db.Detach();
            }
        }

        /// <summary>Creates database helper instance.</summary>
        /// <param name="commandTimeout">Command timeout in seconds.</param>
        /// <returns>A newly created database helper.</returns>
        public static IDb Create(int commandTimeout)
        {
            using (var db = new Disposer<IDb>()) {
                db.Object = Create();
                db.Object.CommandTimeout = commandTimeout;
                return db.Detach();
            }
        }

        /// <summary>Registers database provider in unity using factory method.</summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Should be disposed by a calling code.")]
        public static void RegisterForUnity(string applicationName = null)
        {
            // This is static and shared by every DbHelper; CreateConnection reads it to set
            // Application Name on each connection.
            ApplicationName = applicationName;
            UnityContainerProvider.Instance.RegisterType<IDb>(
                new InjectionFactory(c => new DbHelper())
            );
        }
#endregion

        private static T? GetScalar<T>(object scalar)
            where T : struct
        {
            // Both null (no row) and DBNull (SQL NULL) map to a null result.
            if (scalar == null || Convert.IsDBNull(scalar))
                return null;

            // A value that cannot be converted throws, so it is not taken for a missing one.
            return (T)Convert.ChangeType(scalar, typeof(T));
        }

        /// <summary>Creates connection stirng without database name.</summary>
        /// <param name="connectionString">Source connection string.</param>
        /// <returns>A new connection string without database.</returns>
        public static string CreateConnectionStringWithoutDatabase(string connectionString)
        {
            var builder = new SqlConnectionStringBuilder(connectionString);
            builder.Remove(DbHelper.InitialCatalogKeyword);
            return builder.ConnectionString;
        }

        /// <summary>Builds a properly double quoted safe connection string.</summary>
        /// <param name="server">Database server address.</param>
        /// <param name="database">Database name.</param>
        /// <param name="user">Database user name.</param>
        /// <param name="password">Databse password.</param>
        /// <param name="encrypt">Encrypt connection.</param>
        /// <param name="trustServerCertificate">Whether the channel is encrypted while bypassing walking the certificate chain to validate trust.</param>
        /// <returns>Sql connection.</returns>
        /// <remarks>
        /// <para>One may use <see cref="SqlConnectionStringBuilder"/> with <see cref="SqlConnectionStringBuilder.ConnectionString"/> that
        /// escapes forbidden characters by using double quotes which has the following issues:</para>
        /// <list type="bullet">
        ///   <item>Database user cannot have single quotes, for example <strong>c'mon</strong> produces <strong>"user=c'mon"</strong> when <see cref="SqlConnectionStringBuilder.UserID"/>
        /// is set. It will be correct to produce <strong>user='c''mon'</strong> like <strong>SQL Server Management Studio</strong> does.</item>
        ///   <item>Database password cannot have single quotes, for example <strong>c'mon</strong> produces <strong>"password=c'mon"</strong> when <see cref="SqlConnectionStringBuilder.Password"/>
        /// is set. It will be correct to produce <strong>password='c''mon'</strong> like <strong>SQL Server Management Studio</strong> does.</item>
        ///   <item>In order to use a password having double quotes set the <see cref="SqlConnectionStringBuilder.Password"/> and then remove and replace double quotes around.</item>
        /// <listheader>The builder should look like the following:</listheader>
        /// <code>
        /// var builder = new SqlConnectionStringBuilder();
        /// builder.InitialCatalog = sqlDatabase ?? "master";
        /// builder.DataSource = sqlServer;
        /// builder.IntegratedSecurity = sqlUser.IsNullOrEmpty(); // integrated (SSPI) or sql
        /// if (!builder.IntegratedSecurity) { // sql aka mixed
        ///     builder.UserID = sqlUser.Replace("'", "''");
        ///     if (!sqlPassword.IsNullOrEmpty())
        ///         builder.Password = Guid.NewGuid().ToString();
        /// }
        /// builder.Pooling = true;
        /// var connectionString = builder.ConnectionString.Replace('"', '\'');
        /// if (!sqlPassword.IsNullOrEmpty())
        ///     connectionString = connectionString.Replace(builder.Password, string.Format("'{0}'", sqlPassword.Replace("'", "''")));
        /// config.Db = Database.CreateDatabase("MyDatabase", connectionString);
        /// </code>
        /// </list>
        /// </remarks>
        public static string BuildSafeConnectionString(string server, string database, string user, string password, bool encrypt = false, bool trustServerCertificate = false)
        {
            var builder = new SqlConnectionStringBuilder();
            if (!StringUtility.IsNullOrEmpty(database))
                builder.InitialCatalog = database;

            builder.DataSource = server;
            builder.IntegratedSecurity = StringUtility.IsNullOrEmpty(user);
            builder.Pooling = true;
            if (encrypt)
                builder.Encrypt = true;
            if (trustServerCertificate)
                builder.TrustServerCertificate = true;
            return BuildSafeConnectionString(builder, user, password);
        }

        private static string BuildSafeConnectionString(SqlConnectionStringBuilder builder, string user, string password)
        {
            Guid? guid = null;
            // With integrated security, user and password are ignored entirely.
            if (!builder.IntegratedSecurity) {
                // User is only null-checked for emptiness upstream, so it is non-empty here;
                // quotes are doubled because the builder's double quotes become single quotes
                // below.
                builder.UserID = user.Replace("'", "''");
                if (!StringUtility.IsNullOrEmpty(password)) {
                    guid = Guid.NewGuid();
                    // A GUID placeholder keeps the builder from quoting the real password; the
                    // GUID text holds no quotes, so the later Replace finds exactly it.
                    builder.Password = guid.ToString();
                }
            }

            // Every double quote the builder emitted becomes a single quote, giving the SSMS-style
            // 'value' form with doubled inner quotes.
            var connectionString = builder.ConnectionString.Replace('"', '\'');
            return !guid.HasValue ? connectionString
                : connectionString.Replace(guid.ToString(), string.Format("'{0}'", password.Replace("'", "''")));
        }

        /// <summary>Create database instance for data schema.</summary>
        /// <param name="connectionString">A string that contains connection definition.</param>
        /// <param name="passphrase">A pass phrase used to encrypt decrypt data.</param>
        /// <returns>Database instance.</returns>
        public static IDb CreateDataDbHelper(string connectionString, string passphrase = null)
        {
            // A null passphrase becomes empty, so the configured DatabasePassword is not used
            // here, unlike the public constructor.
            return new DbHelper(new SqlDatabase(connectionString), passphrase ?? string.Empty);
        }

        /// <summary>Initializes a new instance of the <see cref="DbHelper"/> class.</summary>
        /// <remarks>The constructor relies on database defined in configuration as
        /// <c>connectionStrings/add[@name]</c> and <c>dataConfiguration/defaultDatabase</c>.</remarks>
        protected DbHelper()
        {
            Db = CreateDatabase();
            // CreateDatabase may return null here, and this constructor does not check for it.
            Passphrase = DatabasePassword;
        }

        /// <summary>Initializes a new instance of the <see cref="DbHelper"/> class.</summary>
        /// <param name="database">Base database.</param>
        /// <param name="passphrase">Database passphrase.</param>
        public DbHelper(Database database, string passphrase = null)
        {
            if (database == null)
                throw new ArgumentNullException("database");

            Db = database;
            Passphrase = passphrase ?? DatabasePassword;
        }

        /// <summary>Gets database instance.</summary>
        /// <value>Database instance.</value>
        public Database Db { get; }

        /// <summary>Creates new <see cref="SqlConnectionStringBuilder">SqlConnectionStringBuilder</see> instance from <see cref="Db"/>.</summary>
        /// <returns>A new <see cref="SqlConnectionStringBuilder">SqlConnectionStringBuilder</see> representing the same connection string as database.</returns>
        public SqlConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new SqlConnectionStringBuilder(Db.ConnectionString);
        }

        /// <inheritdoc/>
        protected override DbConnection CreateConnection()
        {
            using (var connection = new Disposer<DbConnection>()) {
                connection.Object = Db.CreateConnection();
                // Application Name overrides whatever the configured string holds; "EvneNo
                // Console" is used when no name was registered.
                var builder = new SqlConnectionStringBuilder(connection.Object.ConnectionString) {
                    ApplicationName = ApplicationName ?? "EvneNo Console"
                };
                connection.Object.ConnectionString = builder.ConnectionString;
                return connection.Detach();
            }
        }

        /// <inheritdoc/>
        public DbCommand CreateStoredProcedureCommand(string storedProcedureName, params object[] parameterValues)
        {
            // This is read before building the command so that table-valued parameter type names
            // can be compared to the current database.
            var initialCatalog = CreateConnectionStringBuilder().InitialCatalog;
            DbCommand command;
            using (var disposer = new Disposer<DbCommand>()) {
                command = disposer.Object = Db.GetStoredProcCommand(storedProcedureName, parameterValues);
                command.CommandTimeout = CommandTimeout;
                command.Connection = (DbConnection)Connection;
                command.Transaction = (DbTransaction)Transaction;

                var parameters = command.Parameters.OfType<SqlParameter>();
                foreach (var p in parameters) {
                    if (p.SqlDbType == SqlDbType.Structured) {
                        var name = p.TypeName;
                        // Only a "Catalog.schema.type" name is shortened to "schema.type"; if
                        // stripping the catalog leaves no dot, the original name is kept. For
                        // example, "Db.dbo.IdList" becomes "dbo.IdList".
                        if (name.StartsWith(initialCatalog + ".", StringComparison.CurrentCultureIgnoreCase)) {
                            name = name.Substring(initialCatalog.Length + 1);
                            if (name.Contains("."))
                                p.TypeName = name;

                            // DBNull is reset to null for structured parameters whose type name
                            // starts with the catalog prefix.
                            if (p.Value == DBNull.Value)
                                p.Value = null;
                        }
                    }
                }
                command = disposer.Detach();
            }
            return command;
        }

        object ExecuteScalarInternal(IDbCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command", "sql is null.");

            using (var reader = new RowReader(this, command, CommandBehavior.SingleRow))
                return reader.Read() ? reader.GetNValue(0) : null;
        }

        /// <inheritdoc/>
        public object ExecuteScalar(ISqlClause sql)
        {
            using (var command = CreateCommand(sql)) 
                return ExecuteScalarInternal(command);
        }

        /// <inheritdoc/>
        public object ExecuteStoredProcedureScalar(string spName, params object[] parameters)
        {
            using (var command = CreateStoredProcedureCommand(spName, parameters)) 
                return ExecuteScalarInternal(command);
        }

        /// <inheritdoc/>
        public int ExecuteNonQuery(IDbCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command", "sql is null.");

            using (var reader = new RowReader(this, command, CommandBehavior.SingleRow))
                return reader.Reader.RecordsAffected;
        }

        /// <inheritdoc/>
        public T? ExecuteStoredProcedureNScalar<T>(string spName, params object[] parameters)
            where T : struct
        {
            return GetScalar<T>(ExecuteStoredProcedureScalar(spName, parameters));
        }

        /// <inheritdoc/>
        public T ExecuteStoredProcedureScalar<T>(string spName, params object[] parameters)
            where T : struct
        {
            var result = ExecuteStoredProcedureNScalar<T>(spName, parameters);
            if (result.HasValue)
                return result.Value;

            throw new DataProcessingException("The '" + spName + "' did not execute properly.");
        }

        /// <inheritdoc/>
        public string ExecuteStoredProcedureNStringScalar(string spName, params object[] parameters)
        {
            return ExecuteStoredProcedureScalar(spName, parameters) as string;
        }

        /// <inheritdoc/>
        public T? ExecuteNScalar<T>(ISqlClause sql)
            where T : struct
        {
            return GetScalar<T>(ExecuteScalar(sql));
        }

        /// <inheritdoc/>
        public T ExecuteScalar<T>(ISqlClause sql)
            where T: struct
        {
            var result = ExecuteNScalar<T>(sql);
            if (result.HasValue)
                return result.Value;

            throw new DataProcessingException("The SQL statement did not execute properly.");
        }

        /// <inheritdoc/>
        public int? ExecuteNIntScalar(ISqlClause sql)
        {
            return ExecuteNScalar<int>(sql);
        }

        /// <inheritdoc/>
        public int ExecuteIntScalar(ISqlClause sql)
        {
            return ExecuteScalar<int>(sql);
        }

        /// <inheritdoc/>
        public string ExecuteNStringScalar(ISqlClause sql)
        {
            return ExecuteScalar(sql) as string;
        }

        /// <inheritdoc />
        public override int ExecuteNonQuery(ISqlClause sql)
        {
            using (var command = CreateCommand(sql))
                return ExecuteNonQuery(command);
        }

        /// <inheritdoc />
        public int ExecuteStoredProcedure(string spName, params object[] parameters)
        {
            using (var command = CreateStoredProcedureCommand(spName, parameters))
                return ExecuteNonQuery(command);
        }

        const string ReturnValueParameterName = "@RETURN_VALUE";

        /// <inheritdoc />
        public int ExecuteStoredProcedureWithReturnValue(string spName, params object[] parameters)
        {
            using (var command = CreateStoredProcedureCommand(spName, parameters)) {
                ExecuteNonQuery(command);
                // A missing or non-int return value yields 0, so 0 cannot be told apart from "no
                // return value".
                return (command.Parameters.Contains(ReturnValueParameterName) ? Db.GetParameterValue(command, ReturnValueParameterName) : null) as int? ?? 0;
            }
        }

        /// <inheritdoc />
        public int ExecuteStoredProcedureIntScalar(string spName, params object[] parameters)
        {
            return ExecuteStoredProcedureScalar<int>(spName, parameters);
        }

        /// <inheritdoc />
        public int? ExecuteStoredProcedureNIntScalar(string spName, params object[] parameters)
        {
            return ExecuteStoredProcedureNScalar<int>(spName, parameters);
        }

        /// <inheritdoc />
        public void SetDeadlockPriority(int priority)
        {
            ExecuteNonQuery(
                SqlHelper.SetDeadlockPriority(priority)
            );
        }

        /// <inheritdoc />
        public bool ExecuteInBatches(ISqlClause sql, Func<bool> isStop = null, IsolationLevel? transaction = null)
        {
            // int.MinValue marks "first pass"; the first batch's affected count becomes the
            // reference batch size.
            int rows = int.MinValue;
            int count;
            do {
                if (transaction != null)
                    BeginTransaction((IsolationLevel)transaction, false);

                // Each batch runs in its own transaction, committed before the next, so work done
                // before a stop or failure stays committed.
                count = ExecuteNonQuery(sql);
                if (rows == int.MinValue)
                    rows = count;

                if (transaction != null)
                    CommitTransaction(true);

                if (isStop != null && isStop())
                    return false;
            } while (count > 0 && count >= rows);

            return true;
        }

        /// <inheritdoc />
        public int GetTotalCount(SqlSelect sql, int sourceCount)
        {
            if (sql == null)
                throw new ArgumentNullException("sql");

            // A non-null value means the count could be derived without querying, possibly from
            // sourceCount.
            var value = sql.ConvertToSqlCount(sourceCount);
            if (value != null)
                return (int)value;

            // if inner query has a group or is distinct, we need to add such query as query expression and wrap it into outer count query
            if (sql.AutoGroup || sql.GroupBy.Count > 0 || sql.Having.Count > 0 || sql.Distinct)
            {
                // The grouped query is mutated into a CTE named "Data", so the caller's SqlSelect
                // is changed after this call.
                sql.Cte = new CteInfo("Data", true);
                var innerSql = new SqlSelect(sql.Cte.Alias) {
                    Fields = {
                        new SqlAggregateField("*", SqlAggregationType.Count)
                    }
                };
                var outerSql = new SqlStatementCollection(false) {
                    sql,
                    innerSql
                };

                return ExecuteIntScalar(outerSql);
            }

            return ExecuteIntScalar(sql);
        }

        /// <summary>Gets or sets passphrase.</summary>
        /// <value>Passphrase.</value>
        public string Passphrase { get; set; }

        /// <inheritdoc />
        public override DataRowReader CreateReader(
            ISqlClause sql, CommandBehavior behavior = CommandBehavior.Default)
        {
            return new RowReader(this, sql, behavior);
        }

        /// <inheritdoc />
        public override DataRowReader CreateReader(string spName, CommandBehavior behavior, params object[] parameters)
        {
            using (var command = CreateStoredProcedureCommand(spName, parameters))
                return new RowReader(this, command, behavior);
        }

        /// <summary>Opens the FILESTREAM value of <paramref name="dataColumn"/> in the row <paramref name="id"/>.</summary>
        public SqlFileProxyStream OpenFileStream(Guid id, SqlFieldName dataColumn, FileAccess fileAccess = FileAccess.ReadWrite, FileOptions fileOptions = FileOptions.SequentialScan, IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
        {
            if (dataColumn == null)
                throw new ArgumentNullException("dataColumn");

            var dataTable = (DbTableWithId)dataColumn.Table;
            var sql = new SqlSelect(dataTable) {
                Fields = {
                    new SqlSelectPathNameField(dataColumn, null),
                    SqlHelper.FileStreamTransactionContext
                }
            };
            sql.Where.Add(dataTable.Id, SqlComparisonOperator.Equals, id.ToString());
            // A transaction is opened only if none exists; the proxy stream then owns it and ends
            // it on dispose.
            var openTransaction = Transaction == null;
            try {
                if (openTransaction)
                    BeginTransaction(isolationLevel, false);

                using (var reader = CreateReader(sql, CommandBehavior.SingleRow)) {
                    if (!reader.Read())
                        return new SqlFileProxyStream(null, openTransaction ? this : null);

                    var path = reader.GetNString(0);
                    if (StringUtility.IsNullOrEmpty(path))
                        return new SqlFileProxyStream(null, openTransaction ? this : null);
                    using (var fileStream = new Disposer<SqlFileStream>()) {
                        // Write-only is promoted to ReadWrite; passing Write straight through to
                        // SqlFileStream is not done here.
                        if (fileAccess == FileAccess.Write)
                            fileAccess = FileAccess.ReadWrite;
                        // Column 1 is the FILESTREAM transaction context, which is only valid
                        // inside the open transaction.
                        fileStream.Object = new SqlFileStream(path, reader.GetBytes(1), fileAccess, fileOptions, 0);
                        using (var sqlFileProxyStream = new Disposer<SqlFileProxyStream>()) { 
                            sqlFileProxyStream.Object = new SqlFileProxyStream(fileStream.Object, openTransaction ? this : null);
                            // Ownership moves step by step: the proxy owns the file stream, and
                            // the caller owns the proxy.
                            fileStream.Detach();
                            return sqlFileProxyStream.Detach();
                        }
                    }
                }
            }
            catch {
                // Only a transaction started here is rolled back; the caller's own transaction is
                // left for the caller.
                if (openTransaction)
                    RollbackTransaction();
                throw;
            }
        }

        class ConfigurationUnityRegistrationDetector : CommonConfigRegistrationDetector
        {
            protected override void OnRegistration()
            {
                // Clearing the cache on configuration re-registration makes the next read decrypt
                // the password from the new settings.
                lock (DbHelper.databasePasswordLocker)
                {
                    DbHelper.databasePassword = null;
                }
            }
        }
    }
}
