/*
 * Exercises Estimator.PopulateFromDb against a SQLite database, which is reached through a
 * Common.config that DbHelperTests.WriteCommonConfig writes. The constructor runs in a fixed
 * order: reset the Unity container, register DbHelper, load the model, mark Matches.Match with an
 * estimate of 99, create every model table except Users with untyped columns, insert sample rows,
 * and write the config. Dispose undoes this in reverse, clearing SQLite pools so the database file
 * can be deleted. The collection attribute keeps these tests from running alongside others that
 * share the Unity container.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DatabaseSizeEstimator;
using EvneNo.Config;
using EvneNo.Data;
using EvneNo.Unity;
using Xunit;

namespace EvneNo.Tests
{
    /// <summary>Estimator.PopulateFromDb on the SQLite stand-in for SQL Server, through a Common.config.</summary>
    [Collection("UnityContainerProvider")]
    public class PopulateTests : IDisposable
    {
        /// <summary>
        /// A fresh Guid-named directory per test instance gives each test its own database file and
        /// config.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        readonly string config;
        readonly Estimator estimator = new Estimator();
        /// <summary>
        /// Months is preset to 7, and the populate test expects it to stay 7 while the other inputs
        /// are filled in.
        /// </summary>
        readonly SimulationData data = new SimulationData { Months = 7 };
        readonly SqlColumn match;

        /// <summary>
        /// PopulateFromDb receives this processor, and setting IsStop makes it return before
        /// measuring anything.
        /// </summary>
        class Processor : IThreadedProcessor
        {
            public bool IsStop { get; set; }
        }

        public PopulateTests()
        {
            UnityContainerProvider.Reset();
            DbHelper.RegisterForUnity();
            estimator.Load();
            match = estimator.VariableSizeColumns.Single(c => c.DisplayName == "Matches.Match");
            // 99 is a marker: it survives a stopped populate and becomes the measured average
            // otherwise.
            match.VariableSizeEstimate = 99;

            var file = Path.Combine(dir, "Console.db");
            // Every table of the model but Users, with its columns and no types.
            var sql = string.Concat(estimator.Tables.Where(t => t.DisplayName != "Users").Select(t =>
                $"CREATE TABLE [{t.DisplayName}] ({string.Join(", ", t.Columns.Select(c => "[" + c.DisplayName.Substring(t.DisplayName.Length + 1) + "]"))});"));
            // Endpoints gets five rows, one with a NULL RegisteredId, and the expected Endpoints
            // input is 4. Matches holds eleven 4-byte values and one 16-byte value, averaging (44
            // + 16) / 12 = 5. LogData pairs 6 searches with 5, giving 30 rows.
            sql += @"INSERT INTO Endpoints(Id, RegisteredId) VALUES (1, 'a'), (2, 'b'), (3, 'c'), (4, 'd'), (5, NULL);
INSERT INTO MatchLocations(Id, EndpointId) VALUES (1, 1), (2, 1), (3, 2), (4, 2), (5, 2), (6, 2);
INSERT INTO Matches(Id, MatchLocationId, Match) VALUES (1, 1, x'01020304'), (2, 1, x'01020304'), (3, 1, x'01020304'), (7, 1, x'01020304'), (8, 1, x'01020304'), (9, 1, x'01020304'),
 (4, 2, x'0102030405060708090A0B0C0D0E0F10'), (5, 3, x'01020304'), (6, 4, x'01020304'), (10, 3, x'01020304'), (11, 3, x'01020304'), (12, 3, x'01020304');
INSERT INTO SearchDetails(Id, SearchStart) VALUES (1, '2026-01-05'), (2, '2026-01-20'), (3, '2026-02-03'), (4, '2026-01-10'), (5, '2026-01-12'), (6, '2026-01-15');
INSERT INTO SearchHistory(Id, SearchId, EndpointId) VALUES (1, 1, 1), (2, 2, 1), (3, 3, 1), (4, 4, 2), (5, 5, 2), (6, 6, 2);
INSERT INTO MatchDataHistory(Id, SearchId, MatchId, Timestamp, IsDefault, ActionType) VALUES (1, 1, 1, '2026-01-05', 1, 0), (2, 2, 4, '2026-01-20', 1, 0), (3, 5, 5, '2026-01-12', 1, 0),
 (4, 3, 1, '2026-02-03', 1, 2), (5, 3, 4, '2026-02-03', 1, 1), (6, 6, 5, '2026-01-15', 1, 3), (7, 6, 2, '2026-01-15', 1, 5), (8, 3, 5, '2026-02-03', 1, 2), (9, 6, 4, '2026-01-15', 1, 1), (10, 5, 6, '2026-01-12', 1, 0);
INSERT INTO LogData(Id) SELECT a.Id * 10 + b.Id FROM SearchDetails a, SearchDetails b WHERE b.Id <= 5;";
            // The command runs all statements in one ExecuteNonQuery, after the connection is
            // opened.
            using (var connection = new SQLiteConnection($"Data Source={file}"))
            using (var command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }

            config = Path.Combine(dir, "Common.config");
            DataServer.DbHelperTests.WriteCommonConfig(config, file, null);
        }

        public void Dispose()
        {
            ConfigHelper.Dispose();
            UnityContainerProvider.Reset();
            // Pooled connections keep the database file open, so clearing the pools must come
            // before Directory.Delete.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PopulateMeasuresTheDatabaseAndNamesWhatIsMissing()
        {
            // Users was never created, so the exception names that table and its Name column but
            // no table that exists. Rows, estimates and inputs are still filled in for the tables
            // found.
            var ex = Assert.Throws<InformationException>(() => estimator.PopulateFromDb(config, data, new Processor()));

            Assert.Contains("[dbo].[Users]", ex.Message);
            Assert.Contains("[dbo].[Users].[Name]", ex.Message);
            Assert.DoesNotContain("[dbo].[Matches]", ex.Message);
            Assert.Equal(5, match.VariableSizeEstimate);
            Assert.Equal(new long[] { 5, 6, 12, 6, 10, 30 }, new[] { "Endpoints", "MatchLocations", "Matches", "SearchDetails", "MatchDataHistory", "LogData" }.Select(n => estimator.Tables.Single(t => t.DisplayName == n).Rows));
            Assert.Equal(new[] { 4, 3, 3, 5, 2, 2, 3, 7 }, new[] { data.Endpoints, data.LocationsPerEndpoint, data.MatchesPerLocation, data.LogLinesPerSearch, data.Searches, data.NewLocationsPerSearch, data.ProtectedLocationsPerSearch, data.Months });
        }

        [Fact]
        public void PopulateReturnsAtOnceWhenStopped()
        {
            // When stopped, no exception is thrown despite the absent Users table, and no
            // estimate, row or input changes.
            estimator.PopulateFromDb(config, data, new Processor { IsStop = true });

            Assert.Equal(99, match.VariableSizeEstimate);
            Assert.Equal(0, data.Endpoints);
            Assert.All(estimator.Tables, t => Assert.Equal(0, t.Rows));
        }
    }
}
