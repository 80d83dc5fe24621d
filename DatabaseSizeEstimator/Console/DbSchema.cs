/*
 * Gives the estimator one shared descriptor object per console table, reached through static
 * fields. Tables with named columns get a sealed subclass, and each column property calls
 * GetFieldName with nameof of itself, so the column it asks for is always the property's own name.
 * Tables named only as a whole use DbCustomTable with the name passed in. CredentialsTable does
 * the same and adds two columns. The descriptors are built once, when DbSchema is first used, and
 * every caller shares them.
 */
namespace EvneNo.Console.Data
{
    using EvneNo.Data;
    using EvneNo.Data.SqlBuilder;

    /// <summary>
    /// The console database tables and fields the estimator names; RawTableName matches the table
    /// names of the schema model.
    /// </summary>
    public static class DbSchema
    {
        /// <summary>
        /// The field is typed as the sealed subclass, not DbTable, so callers reach its column
        /// properties without a cast; the fields typed DbTable expose only what DbTable offers.
        /// </summary>
        public static readonly SearchDetailsTable SearchDetails = new SearchDetailsTable();
        public static readonly SearchHistoryTable SearchHistory = new SearchHistoryTable();
        public static readonly MatchLocationsTable MatchLocations = new MatchLocationsTable();
        /// <summary>
        /// DbCustomTable takes the raw table name as a constructor argument, whereas the sealed
        /// subclasses override RawTableName instead.
        /// </summary>
        public static readonly DbTable MatchLocationDetails = new DbCustomTable("MatchLocationDetails");
        public static readonly MatchesTable Matches = new MatchesTable();
        public static readonly MatchDataHistoryTable MatchDataHistory = new MatchDataHistoryTable();
        public static readonly DbTable Uploads = new DbCustomTable("Uploads");
        public static readonly DbTable LogData = new DbCustomTable("LogData");
        public static readonly EndpointsTable Endpoints = new EndpointsTable();
        public static readonly DbTable EndpointDetails = new DbCustomTable("EndpointDetails");
        public static readonly DbTable EndpointsIps = new DbCustomTable("EndpointsIps");
        public static readonly DbTable EndpointsMacs = new DbCustomTable("EndpointsMacs");
        public static readonly DbTable TagsEndpoints = new DbCustomTable("TagsEndpoints");
        public static readonly DbTable Users = new DbCustomTable("Users");
        public static readonly IgnoreMatchesDataTable IgnoreMatchesData = new IgnoreMatchesDataTable();
        public static readonly PolicyDatabasesTable PolicyDatabases = new PolicyDatabasesTable();
        public static readonly CustomTypesTable CustomTypes = new CustomTypesTable();
        /// <summary>
        /// These are three instances of one class, each with its own raw name, and all three expose
        /// the same User and Password columns.
        /// </summary>
        public static readonly CredentialsTable PolicyRemoteComputers = new CredentialsTable("PolicyRemoteComputers");
        public static readonly CredentialsTable PolicyWebSites = new CredentialsTable("PolicyWebSites");
        public static readonly CredentialsTable PolicySharePointSites = new CredentialsTable("PolicySharePointSites");

        public sealed class SearchDetailsTable : DbTableWithId
        {
            public override string RawTableName => "SearchDetails";
            /// <summary>
            /// The property is computed on each read rather than cached, and renaming it also
            /// changes the column name it asks for.
            /// </summary>
            public SqlFieldName SearchStart => GetFieldName(nameof(SearchStart));
        }

        /// <summary>
        /// This is the only sealed table class here that derives from DbTable directly rather than
        /// from DbTableWithId or DbCustomTable.
        /// </summary>
        public sealed class SearchHistoryTable : DbTable
        {
            public override string RawTableName => "SearchHistory";
            public SqlFieldName SearchId => GetFieldName(nameof(SearchId));
            public SqlFieldName EndpointId => GetFieldName(nameof(EndpointId));
        }

        public sealed class MatchLocationsTable : DbTableWithId
        {
            public override string RawTableName => "MatchLocations";
            public SqlFieldName EndpointId => GetFieldName(nameof(EndpointId));
        }

        public sealed class MatchesTable : DbTableWithId
        {
            public override string RawTableName => "Matches";
            public SqlFieldName MatchLocationId => GetFieldName(nameof(MatchLocationId));
            /// <summary>
            /// Matches and IgnoreMatchesData both name a Match column, and each is resolved against
            /// its own table descriptor.
            /// </summary>
            public SqlFieldName Match => GetFieldName(nameof(Match));
        }

        public sealed class MatchDataHistoryTable : DbTableWithId
        {
            public override string RawTableName => "MatchDataHistory";
            public SqlFieldName SearchId => GetFieldName(nameof(SearchId));
            public SqlFieldName MatchId => GetFieldName(nameof(MatchId));
            public SqlFieldName Timestamp => GetFieldName(nameof(Timestamp));
            public SqlFieldName IsDefault => GetFieldName(nameof(IsDefault));
            public SqlFieldName ActionType => GetFieldName(nameof(ActionType));
        }

        public sealed class EndpointsTable : DbTableWithId
        {
            public override string RawTableName => "Endpoints";
            public SqlFieldName RegisteredId => GetFieldName(nameof(RegisteredId));
        }

        public sealed class IgnoreMatchesDataTable : DbTableWithId
        {
            public override string RawTableName => "IgnoreMatchesData";
            public SqlFieldName Match => GetFieldName(nameof(Match));
        }

        public sealed class PolicyDatabasesTable : DbTableWithId
        {
            public override string RawTableName => "PolicyDatabases";
            public SqlFieldName Connection => GetFieldName(nameof(Connection));
        }

        public sealed class CustomTypesTable : DbTableWithId
        {
            public override string RawTableName => "CustomTypes";
            public SqlFieldName Value => GetFieldName(nameof(Value));
            public SqlFieldName ExtraData => GetFieldName(nameof(ExtraData));
        }

        /// <summary>
        /// The policy tables that keep a user name and password.
        /// </summary>
        public sealed class CredentialsTable : DbCustomTable
        {
            /// <summary>
            /// The name goes straight to DbCustomTable; this class adds only the two column
            /// properties below.
            /// </summary>
            public CredentialsTable(string rawTableName)
                : base(rawTableName)
            {
            }

            public SqlFieldName User => GetFieldName(nameof(User));
            public SqlFieldName Password => GetFieldName(nameof(Password));
        }
    }
}
