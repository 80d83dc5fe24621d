// Stand-in for Enterprise Library Data's Database, SqlDatabase and their configuration (DatabaseSettings, provider mappings).
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>
    /// A database reached through the ADO.NET provider factory given for its connection string.
    /// </summary>
    public abstract class Database
    {
        protected Database(string connectionString, DbProviderFactory dbProviderFactory)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentException("connectionString is null or empty.", "connectionString");
            if (dbProviderFactory == null)
                throw new ArgumentNullException("dbProviderFactory");

            ConnectionString = connectionString;
            DbProviderFactory = dbProviderFactory;
        }

        public string ConnectionString { get; private set; }

        public DbProviderFactory DbProviderFactory { get; private set; }

        /// <summary>A new, closed connection.</summary>
        public virtual DbConnection CreateConnection()
        {
            var connection = DbProviderFactory.CreateConnection();
            connection.ConnectionString = ConnectionString;
            return connection;
        }

        /// <summary>
        /// A stored procedure command; with values, the parameters are discovered from the
        /// database and the values assigned to them in order (the return value is skipped).
        /// </summary>
        public virtual DbCommand GetStoredProcCommand(string storedProcedureName, params object[] parameterValues)
        {
            if (string.IsNullOrEmpty(storedProcedureName))
                throw new ArgumentException("storedProcedureName is null or empty.", "storedProcedureName");

            var command = DbProviderFactory.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = storedProcedureName;
            if (parameterValues == null || parameterValues.Length == 0)
                return command;

            // Parameters are discovered over a new open connection on every call in this stub,
            // unlike Enterprise Library, which caches the discovered parameters and reuses them
            // for the same connection string and procedure.
            using (var connection = CreateConnection())
            {
                connection.Open();
                command.Connection = connection;
                DeriveParameters(command);
                command.Connection = null;
            }

            int index = 0;
            foreach (DbParameter parameter in command.Parameters)
            {
                if (parameter.Direction == ParameterDirection.ReturnValue)
                    continue;
                if (index == parameterValues.Length)
                    break;
                parameter.Value = parameterValues[index++] ?? DBNull.Value;
            }
            if (index != parameterValues.Length)
                throw new InvalidOperationException("The number of parameter values does not match the parameters of " + storedProcedureName + ".");
            return command;
        }

        public virtual object GetParameterValue(DbCommand command, string name)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            // The name is used exactly as given in this stub; Enterprise Library's SqlDatabase
            // first adds the @ prefix when it is missing, so a name such as Id finds @Id there but
            // not here.
            return command.Parameters[name].Value;
        }

        /// <summary>Fills the parameters of a stored procedure command over its open connection.</summary>
        protected abstract void DeriveParameters(DbCommand discoveryCommand);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    /// <summary>A SQL Server database (System.Data.SqlClient).</summary>
    public class SqlDatabase : Database
    {
        public SqlDatabase(string connectionString)
            : base(connectionString, SqlClientFactory.Instance)
        {
        }

        protected override void DeriveParameters(DbCommand discoveryCommand)
        {
            SqlCommandBuilder.DeriveParameters((SqlCommand)discoveryCommand);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Configuration
{
    /// <summary>
    /// The dataConfiguration section: &lt;dataConfiguration defaultDatabase="name"&gt; with
    /// &lt;providerMappings&gt;&lt;add name="provider invariant name" databaseType="type name"/&gt;.
    /// </summary>
    public class DatabaseSettings : ConfigurationSection
    {
        public const string SectionName = "dataConfiguration";

        [ConfigurationProperty("defaultDatabase")]
        public string DefaultDatabase
        {
            get { return (string)this["defaultDatabase"]; }
            set { this["defaultDatabase"] = value; }
        }

        [ConfigurationProperty("providerMappings")]
        public DbProviderMappingCollection ProviderMappings
        {
            get { return (DbProviderMappingCollection)this["providerMappings"]; }
        }
    }

    /// <summary>The Database type used for the connection strings of one ADO.NET provider.</summary>
    public class DbProviderMapping : ConfigurationElement
    {
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("databaseType", IsRequired = true)]
        public string DatabaseTypeName
        {
            get { return (string)this["databaseType"]; }
            set { this["databaseType"] = value; }
        }

        public Type DatabaseType
        {
            get { return Type.GetType(DatabaseTypeName, true); }
        }
    }

    public class DbProviderMappingCollection : ConfigurationElementCollection
    {
        /// <summary>The mapping of the provider, or null.</summary>
        public DbProviderMapping Get(string name)
        {
            return (DbProviderMapping)BaseGet(name);
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new DbProviderMapping();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DbProviderMapping)element).Name;
        }
    }
}
