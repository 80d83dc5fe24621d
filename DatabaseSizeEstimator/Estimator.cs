/*
 * Builds a model of database tables, columns and indexes from a DacPac model and uses it to
 * estimate database size and memory. Load reads the model XML into SqlTable, SqlColumn and
 * SqlIndex objects and marks some variable-length columns as encrypted. Calculate runs
 * SimulateSearches, which sets row counts from SimulationData and steps month by month, recording
 * growth in MonthlySizes. It then sums table sizes into TotalSize and picks a RAM figure from the
 * MatchDataHistory row count. PopulateFromDb measures a live database to fill column size
 * estimates, table row counts and SimulationData fields. Load must run before Calculate or
 * PopulateFromDb, since both work only on Tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Linq;
using EvneNo;
using EvneNo.Config;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Unity;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Unity;
using Unity.Injection;
using Telerik.Windows.Data;

namespace DatabaseSizeEstimator
{
    /// <summary>
    /// Holds the loaded table model and the results of the last calculation; TotalSize and
    /// TotalRamSize are written through ChangeProperty from the NotifyPropertyChanged base.
    /// </summary>
    public class Estimator : NotifyPropertyChanged
    {
        /// <summary>
        /// Both collections start empty; Load appends to Tables and never clears it, so it fills
        /// the model only once per instance.
        /// </summary>
        public Estimator()
        {
            Tables = new List<SqlTable>();
            MonthlySizes = new RadObservableCollection<NameValuePair<long>>();
        }

        /// <summary>
        /// Works in three passes over the same model element: tables with their columns, then
        /// encrypted flags, then indexes. Indexes come last because they find their tables and
        /// columns by name with First, which throws if the table or column was not loaded.
        /// </summary>
        public void Load()
        {
            XElement modelEl;
            DacPacHelper.LoadModel(out modelEl, ResourcesHelper.ExecutionPath);

            // Only top-level elements of type SqlTable become tables, and the Name attribute is
            // kept exactly as written in the model.
            foreach (var tableEl in modelEl.Elements(DacPacHelper.ElementXName).Where(e => e.GetAttributeValue("Type") == "SqlTable"))
            {
                var table = new SqlTable(tableEl.GetAttributeValue("Name"));
                Tables.Add(table);

                // Single requires exactly one Columns relationship per table and throws if there
                // is none or more than one.
                foreach (var colElement in tableEl.Elements(DacPacHelper.RelationshipXName).Single(e => e.GetAttributeValue("Name") == "Columns").Elements(DacPacHelper.EntryXName).Elements(DacPacHelper.ElementXName))
                {
                    // Returns the first Property child with the given Name attribute, or null when
                    // the column has no such property.
                    Func<string, XElement> property = propertyName => colElement.Elements(DacPacHelper.PropertyXName).FirstOrDefault(e => e.GetAttributeValue("Name") == propertyName);

                    // Simple columns are always kept. Computed columns are kept only when
                    // persisted. Any other column type throws ApplicationException and stops Load.
                    switch (colElement.GetAttributeValue("Type"))
                    {
                        case "SqlSimpleColumn":
                            break;
                        case "SqlComputedColumn":
                            var isPersisted = property("IsPersisted");
                            // A missing IsPersisted property counts as not persisted; the continue
                            // leaves the switch and moves on to the next column of the foreach.
                            if (isPersisted == null || !bool.Parse(isPersisted.GetAttributeValue("Value")))
                            {
                                continue;
                            }
                            break;
                        default:
                            throw new ApplicationException();
                    }

                    var isNullable = property("IsNullable");
                    // A missing IsNullable property makes the column non-nullable.
                    var nullable = isNullable != null && bool.Parse(isNullable.GetAttributeValue("Value"));
                    // Exactly one type specifier of either kind must exist, otherwise Single
                    // throws.
                    var typeSpecifier = colElement.Elements(DacPacHelper.RelationshipXName).Single(e => e.GetAttributeValue("Name") == "TypeSpecifier").Element(DacPacHelper.EntryXName).Elements(DacPacHelper.ElementXName).Single(e => new[] { "SqlTypeSpecifier", "SqlXmlTypeSpecifier" }.Contains(e.GetAttributeValue("Type")));
                    var length = typeSpecifier.Elements(DacPacHelper.PropertyXName).FirstOrDefault(e => e.GetAttributeValue("Name") == "Length");
                    // Size stays null when the type has no Length property; a Length value of "50"
                    // gives 50.
                    int? size = length == null ? (int?)null : int.Parse(length.GetAttributeValue("Value"));
                    // The referenced type name has its square brackets trimmed before parsing, so
                    // "[int]" is parsed as "int" into SqlDbType.
                    var typeName = typeSpecifier.Element(DacPacHelper.RelationshipXName).Element(DacPacHelper.EntryXName).Element(DacPacHelper.ReferencesXName).GetAttributeValue("Name");
                    table.Columns.Add(new SqlColumn(table, colElement.GetAttributeValue("Name"), EnumUtility.Parse<SqlDbType>(typeName.Trim('[', ']')), nullable, size));
                }
            }

            // Each listed field becomes a "RawTableName.FieldName" string so it can be matched
            // against a column's DisplayName.
            var encryptedFields = new[]
            {
                DbSchema.Matches.Match,
                DbSchema.IgnoreMatchesData.Match,
                DbSchema.PolicyDatabases.Connection,
                DbSchema.CustomTypes.Value,
                DbSchema.CustomTypes.ExtraData,
                DbSchema.PolicyRemoteComputers.Password,
                DbSchema.PolicyRemoteComputers.User,
                DbSchema.PolicyWebSites.Password,
                DbSchema.PolicyWebSites.User,
                DbSchema.PolicySharePointSites.User,
                DbSchema.PolicySharePointSites.Password,
            }.Select(f => $"{f.Table.RawTableName}.{f.FieldName}").ToList();

            // Only columns that are not fixed-length are checked, and the name match ignores case
            // under the current culture.
            foreach (var column in Tables.SelectMany(t => t.Columns).Where(c => !c.IsFixedLength))
            {
                if (encryptedFields.Contains(column.DisplayName, StringComparer.CurrentCultureIgnoreCase))
                {
                    column.IsEncrypted = true;
                }
            }

            // Takes the element type, the clustered and unique values to assume when the model
            // omits them, and the name of the relationship that points to the owning table.
            Action<string, bool, bool, string> createIndexes = (type, isClusteredDefault, isUniqueDefault, tableRelationshipName) =>
            {
                foreach (var indexEl in modelEl.Elements(DacPacHelper.ElementXName).Where(e => e.GetAttributeValue("Type") == type))
                {
                    var tableName = indexEl.Elements(DacPacHelper.RelationshipXName).Single(e => e.GetAttributeValue("Name") == tableRelationshipName).Element(DacPacHelper.EntryXName).Element(DacPacHelper.ReferencesXName).GetAttributeValue("Name");

                    var isClusteredEl = indexEl.Elements(DacPacHelper.PropertyXName).FirstOrDefault(e => e.GetAttributeValue("Name") == "IsClustered");
                    var isClustered = isClusteredEl == null ? isClusteredDefault : bool.Parse(isClusteredEl.GetAttributeValue("Value"));

                    var isUniqueEl = indexEl.Elements(DacPacHelper.PropertyXName).FirstOrDefault(e => e.GetAttributeValue("Name") == "IsUnique");
                    var isUnique = isUniqueEl == null ? isUniqueDefault : bool.Parse(isUniqueEl.GetAttributeValue("Value"));

                    // First throws if an index refers to a table that was not loaded as a
                    // SqlTable.
                    var table = Tables.First(t => t.Name == tableName);
                    var index = new SqlIndex(table, indexEl.GetAttributeValue("Name"), isClustered, isUnique);
                    table.Indexes.Add(index);

                    // Key columns come only from ColumnSpecifications entries of type
                    // SqlIndexedColumnSpecification, added in model order.
                    foreach (var colEl in indexEl.Elements(DacPacHelper.RelationshipXName).Single(e => e.GetAttributeValue("Name") == "ColumnSpecifications").Elements(DacPacHelper.EntryXName).Elements(DacPacHelper.ElementXName).Where(e => e.GetAttributeValue("Type") == "SqlIndexedColumnSpecification"))
                    {
                        var columnName = colEl.Elements(DacPacHelper.RelationshipXName).Single(e => e.GetAttributeValue("Name") == "Column").Element(DacPacHelper.EntryXName).Element(DacPacHelper.ReferencesXName).GetAttributeValue("Name");
                        index.Columns.Add(table.Columns.First(c => c.Name == columnName));
                    }

                    // Where is used rather than Single, so an index without IncludedColumns simply
                    // adds none.
                    foreach (var colEl in indexEl.Elements(DacPacHelper.RelationshipXName).Where(e => e.GetAttributeValue("Name") == "IncludedColumns").Elements(DacPacHelper.EntryXName).Elements(DacPacHelper.ReferencesXName))
                    {
                        var columnName = colEl.GetAttributeValue("Name");
                        index.IncludedColumns.Add(table.Columns.First(c => c.Name == columnName));
                    }
                }
            };

            // Primary keys default to clustered and unique, plain indexes to neither, and unique
            // constraints to unique but not clustered; these defaults apply only when the model
            // leaves the property out.
            createIndexes("SqlPrimaryKeyConstraint", true, true, "DefiningTable");
            createIndexes("SqlIndex", false, false, "IndexedObject");
            createIndexes("SqlUniqueConstraint", false, true, "DefiningTable");
        }

        public List<SqlTable> Tables { get; }

        /// <summary>
        /// Recomputed on every enumeration; PopulateFromDb reads it to measure average stored
        /// lengths.
        /// </summary>
        public IEnumerable<SqlColumn> VariableSizeColumns => Tables.SelectMany(t => t.Columns.Where(c => !c.IsFixedLength));

        private long totalSize;
        /// <summary>
        /// Set by Calculate to the sum of every table's Size after the simulation.
        /// </summary>
        public long TotalSize
        {
            get { return totalSize; }
            set { ChangeProperty(nameof(TotalSize), ref totalSize, value); }
        }

        private long totalRamSize;
        /// <summary>
        /// Set by Calculate in bytes, or to long.MaxValue when the history row count is beyond
        /// every RAM tier.
        /// </summary>
        public long TotalRamSize
        {
            get { return totalRamSize; }
            set { ChangeProperty(nameof(TotalRamSize), ref totalRamSize, value); }
        }

        /// <summary>
        /// Sets row counts on the tables that grow with searches and records per-month growth.
        /// Tables fetched through getTable are listed in calculatedTables, and the pass at 201
        /// calls CalculateSize only on the rest.
        /// </summary>
        private void SimulateSearches(SimulationData data)
        {
            MonthlySizes.ClearExt();

            var calculatedTables = new List<SqlTable>();

            Func<DbTable, SqlTable> getTable = table =>
            {
                // First throws if no loaded table has a DisplayName equal to the schema's
                // RawTableName.
                var t = Tables.First(x => x.DisplayName == table.RawTableName);
                calculatedTables.Add(t);
                return t;
            };

            var searchDetails = getTable(DbSchema.SearchDetails);
            var searchHistory = getTable(DbSchema.SearchHistory);
            var matchLocations = getTable(DbSchema.MatchLocations);
            var matchLocationDetails = getTable(DbSchema.MatchLocationDetails);
            var matches = getTable(DbSchema.Matches);
            var matchDataHistory = getTable(DbSchema.MatchDataHistory);
            var uploads = getTable(DbSchema.Uploads);
            var logData = getTable(DbSchema.LogData);

            // Every column size is refreshed before any table size is computed or summed.
            foreach (var column in Tables.SelectMany(t => t.Columns))
            {
                column.UpdateSize();
            }

            // 0. setup
            var endpoints = getTable(DbSchema.Endpoints);

            // With a positive endpoint count, endpoint tables get one row per endpoint and IP and
            // MAC tables two each; 100 endpoints gives 200 IP rows. With zero, Endpoints keeps its
            // current Rows, and the other endpoint tables are never fetched, so the pass at 201
            // calculates them.
            if (data.Endpoints > 0)
            {
                endpoints.Rows = data.Endpoints;
                getTable(DbSchema.EndpointDetails).Rows = data.Endpoints;
                getTable(DbSchema.EndpointsIps).Rows = data.Endpoints * 2;
                getTable(DbSchema.EndpointsMacs).Rows = data.Endpoints * 2;
                getTable(DbSchema.TagsEndpoints).Rows = data.Endpoints;
                getTable(DbSchema.Users).Rows = data.Endpoints;
            }

            // Without months or searches, every table, tracked ones included, is sized once from
            // its current Rows, and MonthlySizes stays empty.
            if (data.Months <= 0 || data.Searches <= 0)
            {
                foreach (var table in Tables)
                {
                    table.CalculateSize();
                }
                return;
            }

            // Endpoints is in calculatedTables and so skipped at 201; this call sizes it when no
            // endpoint count was supplied.
            if (data.Endpoints == 0)
            {
                endpoints.CalculateSize();
            }

            foreach (var table in Tables)
            {
                if (!calculatedTables.Contains(table))
                {
                    table.CalculateSize();
                }
            }

            var endpointCount = endpoints.Rows;
            // One month of searches across all endpoints; 100 endpoints at 4 searches gives 400
            // upload rows, doubled to 800 when log lines are recorded.
            var totalSearches = endpointCount * data.Searches;
            uploads.Rows = totalSearches;

            if (data.LogLinesPerSearch > 0)
            {
                uploads.Rows += totalSearches; // hits/exclusions (figured into upload size above)
            }

            // Search and log history start empty, while locations and matches start at the first
            // search's results: 5 locations per endpoint and 100 endpoints give 500 locations and
            // details, and 1,500 matches at 3 per location.
            searchDetails.Rows = 0;
            searchHistory.Rows = 0;
            logData.Rows = 0;

            var initialLocations = data.LocationsPerEndpoint * endpointCount;

            matchLocations.Rows = initialLocations;
            matchLocationDetails.Rows = initialLocations;
            matches.Rows = initialLocations * data.MatchesPerLocation;
            matchDataHistory.Rows = 0;

            // locations tracks a single endpoint, and lastSize is the size after setup, so Month 1
            // reports only growth beyond that starting state.
            long locations = data.LocationsPerEndpoint;
            long lastSize = SumTables();

            // 1. simulate searches
            using (MonthlySizes.CreateSuspendScope(false))
            {
                for (var idxMonth = 0; idxMonth < data.Months; idxMonth++)
                {
                    // Each month adds a full month of searches to the history tables; 400 searches
                    // at 20 log lines add 8,000 log rows.
                    logData.Rows += data.LogLinesPerSearch * totalSearches;
                    searchDetails.Rows += totalSearches;
                    searchHistory.Rows += totalSearches;

                    long searchesPerMonth = data.Searches;
                    // The first search's locations are already counted at 222 and are treated as
                    // changed through the starting value of changedLocations below.
                    if (idxMonth == 0)
                    {
                        searchesPerMonth--; // skip the first search
                    }

                    // new locations
                    if (data.NewLocationsPerSearch > 0)
                    {
                        // 2 new locations per search, 3 remaining searches and 100 endpoints add
                        // 600 locations and details and, at 3 matches each, 1,800 matches.
                        var newLocations = data.NewLocationsPerSearch * searchesPerMonth * endpointCount;
                        matchLocations.Rows += newLocations;
                        matchLocationDetails.Rows += newLocations;
                        matches.Rows += newLocations * data.MatchesPerLocation;
                    }

                    // changed locations
                    long changedLocations = (idxMonth == 0 ? data.LocationsPerEndpoint : 0);

                    // Each search adds its new locations, counts every current location as
                    // changed, and then removes the protected ones. For example, starting at 10
                    // with New = 2 and Protected = 5, the searches count 12, then 9, then 6, and
                    // the running total goes 10 → 7 → 4 → 1.
                    for (long idxSearch = 0; idxSearch < searchesPerMonth; idxSearch++)
                    {
                        locations += data.NewLocationsPerSearch;
                        changedLocations += locations;
                        locations -= data.ProtectedLocationsPerSearch;
                        // Clamping keeps the count at zero or above; while new locations still
                        // arrive, later searches can raise it again, so the loop only stops early
                        // when none are added.
                        if (locations < 0)
                        {
                            locations = 0;
                            if (data.NewLocationsPerSearch == 0) // no new locations are being added and we're run out of locations, no further changing of the location count is possible, bail out
                            {
                                break;
                            }
                        }
                    }

                    // changedLocations is per endpoint, so it is scaled by endpoints and matches;
                    // 27 changed locations, 100 endpoints and 3 matches per location add 8,100
                    // history rows.
                    matchDataHistory.Rows += changedLocations * endpointCount * data.MatchesPerLocation;

                    // we want to determine how the database grew per month, so add this data to our overview
                    var tablesSize = SumTables();
                    // Entries are labelled from "Month 1", and each value is the difference from
                    // the previous month's total, not a running total.
                    MonthlySizes.Add(new NameValuePair<long>($"Month {idxMonth + 1}", tablesSize - lastSize));
                    lastSize = tablesSize;
                }
            }
        }

        /// <summary>
        /// Holds one entry per simulated month, filled by SimulateSearches after it clears the
        /// collection.
        /// </summary>
        public RadObservableCollection<NameValuePair<long>> MonthlySizes { get; }

        /// <summary>
        /// The simulation must run first because it sets the row counts that SumTables and the RAM
        /// tiers read.
        /// </summary>
        public void Calculate(SimulationData data)
        {
            SimulateSearches(data);

            // compute sizes
            TotalSize = SumTables();

            // compute ram
            var historyRows = Tables.First(t => t.DisplayName == DbSchema.MatchDataHistory.RawTableName).Rows;

            long? gbRam = null;
            // The first tier whose bound is above the history row count wins; 12,000,000 rows is
            // not under 10,000,000 but is under 25,000,000, giving 24 GB.
            foreach (var pair in new[] { new Pair<long, long>(10000000, 16), new Pair<long, long>(25000000, 24), new Pair<long, long>(50000000, 32) })
            {
                if (historyRows < pair.First)
                {
                    gbRam = pair.Second;
                    break;
                }
            }
            if (gbRam == null)
            {
                // 50,000,000 rows or more match no tier, so the value is left at long.MaxValue
                // rather than multiplied.
                gbRam = long.MaxValue;
            }
            else
            {
                // 1024 * 1024 * 1024 is 1,073,741,824, which fits in an int, and it then
                // multiplies the long GB figure, so 24 GB becomes 25,769,803,776 bytes.
                gbRam *= 1024 * 1024 * 1024;
            }

            TotalRamSize = gbRam.Value;
        }

        private long SumTables()
        {
            // Adds the current Size of every loaded table.
            return Tables.Sum(table => table.Size);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "CA bug")]
        public void PopulateFromDb(string pathToCommonConfig, SimulationData data, IThreadedProcessor threadedProcessor)
        {
            if (string.IsNullOrEmpty(pathToCommonConfig))
            {
                throw new ArgumentException("pathToCommonConfig cannot be null or empty.", nameof(pathToCommonConfig));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (threadedProcessor == null)
            {
                throw new ArgumentNullException(nameof(threadedProcessor));
            }

            // The Common configuration source is registered with this path before the connection
            // is created.
            UnityContainerProvider.Instance.RegisterType<IConfigurationSource, FileConfigurationSource>("Common", new InjectionConstructor(pathToCommonConfig));
            var sb = new StringBuilder();

            using (var db = DbHelper.Create())
            {
                db.OpenConnection();

                foreach (var column in VariableSizeColumns)
                {
                    // Averages the stored byte length with NULL counted as 0, cast to bigint for
                    // the sum; values of 10, 20 and NULL average to 10. An empty table returns
                    // NULL, which becomes 0.
                    var sql = $"SELECT AVG(CAST(CASE WHEN {column.Name} IS NULL THEN 0 ELSE DATALENGTH({column.Name}) END as bigint)) FROM {column.Table.Name}";

                    try
                    {
                        if (threadedProcessor.IsStop)
                        {
                            return;
                        }
                        // The bigint average is narrowed to int for the column estimate.
                        column.VariableSizeEstimate = (int)(db.ExecuteNScalar<long>(new SqlSimpleClause(sql)) ?? 0);
                    }
                    catch
                    {
                        // Any failure, such as a column missing from the live database, records
                        // the column name and moves on to the next column.
                        sb.AppendLine(column.Name);
                    }
                }

                // Every loaded table gets its live COUNT(*) as Rows; a failed count keeps the old
                // Rows and records the table name.
                foreach (var table in Tables)
                {
                    var sqlCount = new SqlSelect(table.Name);
                    sqlCount.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));

                    try
                    {
                        if (threadedProcessor.IsStop)
                        {
                            return;
                        }
                        table.Rows = db.ExecuteNScalar<long>(sqlCount) ?? 0;
                    }
                    catch
                    {
                        sb.AppendLine(table.Name);
                    }
                }

                // Only endpoints whose RegisteredId is set are counted.
                var endpointCount = new SqlSelect(DbSchema.Endpoints);
                endpointCount.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));
                endpointCount.Where.Add(DbSchema.Endpoints.RegisteredId, SqlComparisonOperator.IsNotNull);

                // Averages location counts over endpoints that have at least one location; two
                // endpoints with 4 and 6 give 5.
                var locationsPerEndpointSql = $@"WITH Counts AS
(
	SELECT CAST (COUNT({DbSchema.MatchLocations.Id}) AS bigint) Count FROM {DbSchema.MatchLocations} GROUP BY {DbSchema.MatchLocations.EndpointId}
)
SELECT AVG(Count) FROM Counts;";

                // Averages match counts over locations that have at least one match.
                var matchesPerLocationSql =
                    $@"WITH Counts AS
(
	SELECT CAST (COUNT({DbSchema.Matches.Id}) AS bigint) Count FROM {DbSchema.Matches} GROUP BY {DbSchema.Matches.MatchLocationId}
)
SELECT AVG(Count) FROM Counts;";

                // Integer division of log rows by search rows, guarded to 0 when there are no
                // searches; 1,000 lines over 300 searches gives 3.
                var logLinesPerSearchSql = $@"SELECT CASE WHEN EXISTS (SELECT * FROM {DbSchema.SearchDetails}) THEN (SELECT COUNT(*) FROM {DbSchema.LogData}) / (SELECT COUNT(*) FROM {DbSchema.SearchDetails}) ELSE 0 END;";

                // Counts distinct searches per endpoint per calendar month, using only searches
                // with a start time, and averages over those endpoint-month groups.
                var searchesPerMonthSql =
                    $@"WITH Counts AS
(
	SELECT CAST(COUNT(DISTINCT {DbSchema.SearchDetails.Id}) AS bigint) Count FROM {DbSchema.SearchDetails} 
	INNER JOIN {DbSchema.SearchHistory} ON {DbSchema.SearchHistory.SearchId} = {DbSchema.SearchDetails.Id} WHERE {DbSchema.SearchDetails.SearchStart} IS NOT NULL GROUP BY {DbSchema.SearchHistory.EndpointId}, MONTH({DbSchema.SearchDetails.SearchStart}), YEAR({DbSchema.SearchDetails.SearchStart})
)
SELECT AVG(Count) FROM Counts;";

                // Searches are numbered per endpoint by start time and the first is excluded. A
                // match counts as new in a search when its earliest default history entry belongs
                // to that search. Distinct new locations are then counted per search and averaged.
                var newLocationsPerSearchSql =
                    $@"WITH Searches AS
(
	SELECT {DbSchema.SearchDetails.Id} AS Id, {DbSchema.SearchHistory.EndpointId} AS EndpointId, ROW_NUMBER() OVER (PARTITION BY {DbSchema.SearchHistory.EndpointId} ORDER BY {DbSchema.SearchDetails.SearchStart} ASC) RowNumber FROM {DbSchema.SearchDetails} INNER JOIN {DbSchema.SearchHistory} ON {DbSchema.SearchHistory.SearchId} = {DbSchema.SearchDetails.Id} WHERE {DbSchema.SearchDetails.SearchStart} IS NOT NULL
),
SubsequentSearches AS
(
	-- skip the first searches, they do not contribute to 'new locations'
	SELECT Id, EndpointId FROM Searches WHERE RowNumber > 1
),
Data AS
(
	-- number each match's whole history first, then keep its entries in subsequent searches (number 1 there means it was just added)
	SELECT History.SearchId, History.MatchLocationId, History.RowNumber FROM (
	SELECT {DbSchema.MatchDataHistory.SearchId} AS SearchId, {DbSchema.Matches.MatchLocationId} AS MatchLocationId, {DbSchema.MatchLocations.EndpointId} AS EndpointId, ROW_NUMBER() OVER (PARTITION BY {DbSchema.MatchDataHistory.MatchId} ORDER BY {DbSchema.MatchDataHistory.Timestamp} ASC) RowNumber FROM {DbSchema.MatchDataHistory} 
		INNER JOIN {DbSchema.Matches} ON {DbSchema.MatchDataHistory.MatchId} = {DbSchema.Matches.Id} AND {DbSchema.MatchDataHistory.IsDefault} = 1 
		INNER JOIN {DbSchema.MatchLocations} ON {DbSchema.MatchLocations.Id} = {DbSchema.Matches.MatchLocationId}
	) History
		INNER JOIN SubsequentSearches ON SubsequentSearches.Id = History.SearchId AND SubsequentSearches.EndpointId = History.EndpointId
),
Counts AS
(
	SELECT CAST(COUNT(DISTINCT MatchLocationId) AS bigint) Count FROM Data WHERE RowNumber = 1 GROUP BY SearchId
)
SELECT AVG(Count) FROM Counts;";

                var protectedActions = EndpointsDataHandler.GetProtectedActions().Cast<int>().ToList();
                // Ignore is counted as protected along with the protected actions returned
                // by EndpointsDataHandler.
                protectedActions.Add((int)MatchActionType.Ignore);

                // Counts distinct locations per search whose default history entry has a protected
                // action type, then averages over the searches that have any.
                var protectedLocationsPerSearchSql = $@"WITH Counts AS
(
	SELECT CAST(COUNT(DISTINCT {DbSchema.Matches.MatchLocationId}) AS bigint) Count FROM {DbSchema.SearchDetails} INNER JOIN {DbSchema.MatchDataHistory} ON {DbSchema.MatchDataHistory.SearchId} = {DbSchema.SearchDetails.Id} INNER JOIN {DbSchema.Matches} ON {DbSchema.Matches.Id} = {DbSchema.MatchDataHistory.MatchId} AND {DbSchema.MatchDataHistory.IsDefault} = 1
	WHERE {DbSchema.MatchDataHistory.ActionType} IN ({protectedActions.Join(", ")}) GROUP BY {DbSchema.SearchDetails.Id}
)
SELECT AVG(Count) FROM Counts";

                // Pairs each SimulationData property with the query that measures it; the
                // SqlSelect for endpoints is turned into text with ToString and run like the other
                // queries.
                var model = new List<Pair<Expression<Func<int>>, string>>();
                model.Add(new Pair<Expression<Func<int>>, string>(() => data.Endpoints, endpointCount.ToString()));
                model.Add(new Pair<Expression<Func<int>>, string>(() => data.LocationsPerEndpoint, locationsPerEndpointSql));
                model.Add(new Pair<Expression<Func<int>>, string>(() => data.MatchesPerLocation, matchesPerLocationSql));
                model.Add(new Pair<Expression<Func<int>>, string>(() => data.LogLinesPerSearch, logLinesPerSearchSql));
                model.Add(new Pair<Expression<Func<int>>, string>(() => data.Searches, searchesPerMonthSql));
                model.Add(new Pair<Expression<Func<int>>, string>(() => data.NewLocationsPerSearch, newLocationsPerSearchSql));
                model.Add(new Pair<Expression<Func<int>>, string>(() => data.ProtectedLocationsPerSearch, protectedLocationsPerSearchSql));

                foreach (var pair in model)
                {
                    long result;
                    try
                    {
                        if (threadedProcessor.IsStop)
                        {
                            return;
                        }
                        result = db.ExecuteNScalar<long>(new SqlSimpleClause(pair.Second)) ?? 0;
                    }
                    catch
                    {
                        // A failed measurement keeps its previous figure and is listed in the
                        // message thrown at the end.
                        sb.AppendLine(TypeHelper.ExtractPropertyInfo(pair.First).Name);
                        continue;
                    }

                    // The property is taken from the lambda and written with the result truncated
                    // to int; a NULL result has already become 0 and is written as 0.
                    TypeHelper.ExtractPropertyInfo(pair.First).SetValue(data, (int)result, null);
                }
            }

            // Reached only when no stop was requested, so the error list is thrown after every
            // measurement has been tried.
            if (sb.Length > 0)
            {
                throw new InformationException("Some elements were not updated, because they don't exist in the database." + Environment.NewLine + sb);
            }
        }
    }
}
