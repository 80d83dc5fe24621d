/*
 * Checks the Estimator in four stages: loading the table model from the shipped DacPac, the
 * month-by-month growth that Calculate simulates, the path Calculate takes with zero months or
 * searches, and a save-and-restore round trip through StoredData. Each test builds its own
 * Estimator with Load, so row counts and estimates set in one test cannot reach another. Tables
 * and columns are looked up by DisplayName with Single, which throws if a name is absent or
 * appears twice. Most expected numbers come from the fixed inputs built by Inputs.
 */
using System.Data;
using System.IO;
using System.Linq;
using DatabaseSizeEstimator;
using Xunit;

namespace EvneNo.Tests
{
    public class EstimatorTests
    {
        /// <summary>
        /// Load has to run before Tables, VariableSizeColumns or Calculate are used, because the
        /// model is read there.
        /// </summary>
        static Estimator Load()
        {
            var estimator = new Estimator();
            estimator.Load();
            return estimator;
        }

        static SqlTable Table(Estimator estimator, string name) => estimator.Tables.Single(t => t.DisplayName == name);

        /// <summary>
        /// Starting rows follow from these inputs: 10 endpoints × 5 locations gives 50 locations,
        /// and × 2 matches gives 100 matches. Growth comes from 4 searches per endpoint each month,
        /// over 3 months.
        /// </summary>
        static SimulationData Inputs() => new SimulationData { Endpoints = 10, LocationsPerEndpoint = 5, MatchesPerLocation = 2, LogLinesPerSearch = 3, Searches = 4, NewLocationsPerSearch = 1, ProtectedLocationsPerSearch = 2, Months = 3 };

        [Fact]
        public void LoadReadsTheShippedDacPac()
        {
            var estimator = Load();

            // The model holds 20 tables; this count moves whenever the packaged schema gains or
            // loses a table.
            Assert.Equal(20, estimator.Tables.Count);
            var match = Table(estimator, "Matches").Columns.Single(c => c.DisplayName == "Matches.Match");
            Assert.Equal(SqlDbType.VarBinary, match.Type);
            Assert.Equal(512, match.Max);
            Assert.Equal(8, Table(estimator, "Matches").Columns.Single(c => c.DisplayName == "Matches.Id").Size);
            // Eleven variable-size columns are marked encrypted. MatchLocations.Path is a
            // variable-size column that is not encrypted.
            Assert.Equal(11, estimator.VariableSizeColumns.Count(c => c.IsEncrypted));
            Assert.False(Table(estimator, "MatchLocations").Columns.Single(c => c.DisplayName == "MatchLocations.Path").IsEncrypted);

            var history = Table(estimator, "SearchHistory");
            Assert.True(history.ClusteredIndex.Unique);
            // SearchHistory has exactly one nonclustered index, keyed on SearchId alone with
            // EndpointId as its only included column.
            var index = history.Indexes.Single(i => !i.Clustered);
            Assert.Equal("SearchHistory.SearchId", index.Columns.Single().DisplayName);
            Assert.Equal("SearchHistory.EndpointId", index.IncludedColumns.Single().DisplayName);
            var unique = Table(estimator, "MatchLocations").Indexes.Single(i => !i.Clustered);
            Assert.True(unique.Unique);
            Assert.Equal(2, unique.Columns.Count);
            var matches = Table(estimator, "Matches");
            // An index size depends on its table's Rows, so Rows is set before CalculateSize. With
            // 2640 rows the result is 90112 bytes, which is exactly 11 × 8192.
            matches.Rows = 2640;
            Assert.Equal(90112, matches.Indexes.Single(i => !i.Clustered && !i.Unique).CalculateSize());
            // TagsEndpoints is reported as a heap, as opposed to the clustered tables above.
            Assert.True(Table(estimator, "TagsEndpoints").IsHeap);
        }

        [Fact]
        public void CalculateSimulatesMonthByMonth()
        {
            var estimator = Load();
            // A fixed estimate of 10 for every variable-size column makes all sizes nonzero and
            // repeatable.
            foreach (var column in estimator.VariableSizeColumns)
            {
                column.VariableSizeEstimate = 10;
            }

            estimator.Calculate(Inputs());

            // 10 endpoints × 4 searches × 3 months gives 120 searches. LogData is 120 × 3 log
            // lines = 360, and Matches is 160 locations × 2 = 320.
            Assert.Equal(120, Table(estimator, "SearchDetails").Rows);
            Assert.Equal(360, Table(estimator, "LogData").Rows);
            Assert.Equal(80, Table(estimator, "Uploads").Rows);
            Assert.Equal(160, Table(estimator, "MatchLocations").Rows);
            Assert.Equal(320, Table(estimator, "Matches").Rows);
            Assert.Equal(620, Table(estimator, "MatchDataHistory").Rows);
            // Calculate adds one entry per simulated month, named "Month n".
            Assert.Equal(new[] { "Month 1", "Month 2", "Month 3" }, estimator.MonthlySizes.Select(m => m.Name));
            Assert.All(estimator.MonthlySizes, m => Assert.True(m.Value > 0));
            Assert.Equal(estimator.Tables.Sum(t => t.Size), estimator.TotalSize);
            // 16L << 30 is 16 GiB. Other inputs reach 24 GiB or long.MaxValue, as the theory below
            // shows.
            Assert.Equal(16L << 30, estimator.TotalRamSize);
            // The months hold the growth alone, without the starting rows (50 locations, 100 matches).
            foreach (var name in new[] { "SearchDetails", "SearchHistory", "LogData", "MatchDataHistory" })
            {
                // The sum below reads Size straight after Rows changes, so Size has to follow Rows
                // without another Calculate.
                Table(estimator, name).Rows = 0;
            }
            // 50 is the starting location count (10 × 5), and MatchLocationDetails is given the
            // same count.
            Table(estimator, "MatchLocations").Rows = Table(estimator, "MatchLocationDetails").Rows = 50;
            Table(estimator, "Matches").Rows = 100;
            Assert.Equal(estimator.TotalSize - estimator.Tables.Sum(t => t.Size), estimator.MonthlySizes.Sum(m => m.Value));

            // A new estimate reaches the sizes of tables whose rows the next simulation leaves unchanged.
            var data = Inputs();
            // This run changes the rows. The next run changes only an estimate on Users.Name, with
            // the same inputs.
            data.Endpoints = 1000;
            estimator.Calculate(data);
            Table(estimator, "Users").Columns.Single(c => c.DisplayName == "Users.Name").VariableSizeEstimate = 200;
            estimator.Calculate(data);
            var sizes = estimator.Tables.Select(t => t.Size).ToList();
            // Each cached Size must equal a fresh CalculateSize, so an estimate change reaches a
            // table even when the rerun leaves its rows the same.
            Assert.Equal(sizes, estimator.Tables.Select(t => t.CalculateSize()));
        }

        [Theory]
        [InlineData(0, 4, 12000000, 24L << 30)]
        [InlineData(3, 0, 50000000, long.MaxValue)]
        public void CalculateWithoutMonthsOrSearchesSizesTablesFromTheirRows(int months, int searches, long historyRows, long ram)
        {
            var estimator = Load();
            Table(estimator, "MatchDataHistory").Rows = historyRows;
            Table(estimator, "Users").Rows = 5;
            var data = Inputs();
            data.Months = months;
            data.Searches = searches;

            estimator.Calculate(data);

            // Without a simulation the preset history rows survive, but Users comes back as 10
            // rather than the preset 5, so Users is set from the inputs even here.
            Assert.Equal(historyRows, Table(estimator, "MatchDataHistory").Rows);
            Assert.Equal(10, Table(estimator, "Users").Rows);
            Assert.Empty(estimator.MonthlySizes);
            Assert.Equal(estimator.Tables.Sum(t => t.Size), estimator.TotalSize);
            Assert.Equal(ram, estimator.TotalRamSize);
        }

        [Fact]
        public void SavedDataLoadsBackAndGivesTheSameTotals()
        {
            var saved = Load();
            // Users.Name keeps its default estimate, so the restore below must carry a zero value
            // over a nonzero one.
            foreach (var column in saved.VariableSizeColumns.Where(c => c.DisplayName != "Users.Name"))
            {
                column.VariableSizeEstimate = 20;
            }
            saved.Calculate(Inputs());
            var path = Path.GetTempFileName();
            new StoredData(saved.Tables, Inputs()).Save(path);

            var loaded = Load();
            // These values differ from the saved ones so the asserts can show that Restore
            // overwrites them, including with zeros.
            Table(loaded, "IgnoreMatchesData").Rows = 7;
            var name = Table(loaded, "Users").Columns.Single(c => c.DisplayName == "Users.Name");
            name.VariableSizeEstimate = 50;
            var data = StoredData.Load(path);
            // The file is deleted before Restore, so StoredData.Load must already hold everything
            // it read.
            File.Delete(path);
            data.Restore(loaded.Tables);

            Assert.Equal(0, Table(loaded, "IgnoreMatchesData").Rows);
            Assert.Equal(0, name.VariableSizeEstimate);
            Assert.Equal(20, Table(loaded, "Matches").Columns.Single(c => c.DisplayName == "Matches.Match").VariableSizeEstimate);
            Assert.Equal(saved.Tables.Select(t => t.Rows), loaded.Tables.Select(t => t.Rows));
            // The inputs come from the stored data, including Months = 3, so the totals and
            // monthly values must match the saved run exactly.
            loaded.Calculate(data.SimulationData);
            Assert.Equal(3, data.SimulationData.Months);
            Assert.Equal(saved.TotalSize, loaded.TotalSize);
            Assert.Equal(saved.MonthlySizes.Select(m => m.Value), loaded.MonthlySizes.Select(m => m.Value));
        }
    }
}
