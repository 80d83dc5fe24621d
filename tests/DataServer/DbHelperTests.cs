/*
 * Each test gets its own temporary folder and configuration file, a freshly reset Unity container
 * and a DbHelper registration. Items (five rows) and Settings tables are created in the database
 * that configuration names. The tests cover scalar and reader calls, transactions, batched
 * execution, total counts, paging through DataHelper.LoadItems, rollback in RemoveDataRows, the
 * password read from the configuration, and a settings repository whose [Encrypt] properties are
 * stored encrypted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EvneNo.Config;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Unity;
using Xunit;

namespace EvneNo.Tests.DataServer
{
    /// <summary>DbHelper's SQL Server jobs against the SQLite stand-in selected by a Common.config.</summary>
    [Collection("UnityContainerProvider")]
    public class DbHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, and Dispose
        /// removes it.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        readonly IDb db;

        public DbHelperTests()
        {
            // Resetting first keeps registrations from an earlier test out of this one.
            UnityContainerProvider.Reset();
            // The configuration stores the password encrypted.
            // DatabasePasswordIsReadFromTheCommonConfig expects "secret" back from
            // DbHelper.DatabasePassword.
            WriteConfig(DbHelper.EncryptDatabasePassword("secret"));
            DbHelper.RegisterForUnity("Tests");
            db = DbHelper.Create();
            // x'0102' is SQLite's blob literal. Parent is left NULL in every row.
            db.ExecuteNonQuery(Sql("CREATE TABLE [dbo].[Items](Id INTEGER PRIMARY KEY, Name NVARCHAR(50), Created DATETIME, Data VARBINARY(10), Parent INT);"
                + "CREATE TABLE [dbo].[Settings](Name NVARCHAR(100) PRIMARY KEY, Value NVARCHAR(4000));"
                + "INSERT INTO [dbo].[Items](Id, Name, Created, Data) VALUES(1, 'delta', '2024-03-05 10:20:30', x'0102'), (2, 'alpha', '2023-07-01 00:00:00', NULL),"
                + " (3, 'echo', '2024-01-01 00:00:00', NULL), (4, 'bravo', '2024-02-01 00:00:00', NULL), (5, 'charlie', '2024-02-02 00:00:00', NULL)"));
        }

        public void Dispose()
        {
            db.Dispose();
            // The registered configuration sources are released before their files are deleted
            // with the folder.
            ConfigHelper.Dispose();
            UnityContainerProvider.Reset();
            Directory.Delete(dir, true);
        }

        void WriteConfig(string password)
        {
            // Each call writes a new file. DatabasePasswordIsReadFromTheCommonConfig shows that
            // after a second registration the later file's values are read.
            var path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".config");
            WriteCommonConfig(path, Path.Combine(dir, "Main.db"), password);
            ConfigHelper.RegisterFileConfigurationSource(path);
        }

        /// <summary>A Common.config that selects the SQL Server stand-in on the SQLite file <paramref name="database"/>.</summary>
        internal static void WriteCommonConfig(string path, string database, string password)
        {
            // A null password leaves appSettings empty. The provider mapping routes
            // System.Data.SqlClient to the SqlServerOnSqliteDatabase type.
            File.WriteAllText(path, $@"<configuration>
  <configSections><section name=""dataConfiguration"" type=""Microsoft.Practices.EnterpriseLibrary.Data.Configuration.DatabaseSettings, Stubs"" /></configSections>
  <appSettings>{(password == null ? "" : $@"<add key=""DatabasePassword"" value=""{password}"" />")}</appSettings>
  <connectionStrings><add name=""Main"" connectionString=""Data Source={database}"" providerName=""System.Data.SqlClient"" /></connectionStrings>
  <dataConfiguration defaultDatabase=""Main"">
    <providerMappings><add name=""System.Data.SqlClient"" databaseType=""SqlServerOnSqlite.SqlServerOnSqliteDatabase, Stubs"" /></providerMappings>
  </dataConfiguration>
</configuration>");
        }

        static SqlSimpleClause Sql(string sql) => new SqlSimpleClause(sql);

        static SqlSelect Select(params string[] fields)
        {
            var sql = new SqlSelect(Items.Table);
            foreach(var field in fields)
                sql.Fields.Add(field);
            return sql;
        }

        int Count() => db.ExecuteScalar<int>(Sql("SELECT COUNT(*) FROM [dbo].[Items]"));

        [Fact]
        public void ScalarsAndReaderRunOnTheConfiguredDatabase()
        {
            Assert.Equal(1, db.ExecuteNonQuery(Sql("UPDATE [dbo].[Items] SET Parent = 1 WHERE Id = 2")));
            // The table name without [dbo] works too.
            Assert.Equal("delta", db.ExecuteScalar(Sql("SELECT Name FROM [Items] WHERE Id = 1")));
            Assert.Equal(1, db.ExecuteNIntScalar(Sql("SELECT Parent FROM [dbo].[Items] WHERE Id = 2")));
            // A NULL column gives null.
            Assert.Null(db.ExecuteNIntScalar(Sql("SELECT Parent FROM [dbo].[Items] WHERE Id = 1")));
            // No row at all also gives null.
            Assert.Null(db.ExecuteNScalar<long>(Sql("SELECT Id FROM [dbo].[Items] WHERE Id = 9")));
            var sql = Select(Items.Table.GetFieldName("Name"));
            sql.Where.Add(Items.Table.Id, SqlComparisonOperator.Equals, 4);
            Assert.Equal("bravo", db.ExecuteNStringScalar(sql));
            Assert.Equal(5L, db.ExecuteNScalar<long>(Select("MAX(Id)")));

            using(var reader = db.CreateReader(Sql("SELECT Id, Name, Created, Data, Parent FROM [dbo].[Items] WHERE Id IN (1, 2) ORDER BY Id")))
            {
                Assert.True(reader.Read());
                Assert.Equal(1, reader.GetInt(0));
                Assert.Equal("delta", reader.GetString(1));
                Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), reader.GetDateTime(2));
                Assert.Equal(new byte[] { 1, 2 }, reader.GetNBytes(3));
                Assert.Null(reader.GetNInt(4));
                Assert.True(reader.Read());
                Assert.Equal(2L, reader.GetLong(0));
                Assert.Null(reader.GetNBytes(3));
                Assert.Equal(1, reader.GetNInt(4));
                Assert.False(reader.Read());
            }

            var cancelled = db.CreateReader(Sql("SELECT Id FROM [Items]"));
            Assert.True(cancelled.Read());
            // Cancelling a reader in mid-read and then disposing it must not throw.
            cancelled.Cancel();
            cancelled.Dispose();
        }

        [Fact]
        public void TransactionsCommitOrRollBack()
        {
            db.BeginTransaction();
            db.ExecuteNonQuery(Sql("DELETE FROM [dbo].[Items] WHERE Id = 1"));
            // A second BeginTransaction while one is open throws. The rollback then restores all
            // five rows.
            Assert.Throws<ApplicationException>(() => db.BeginTransaction());
            db.RollbackTransaction();
            Assert.Equal(5, Count());

            db.BeginTransaction(IsolationLevel.Serializable);
            db.ExecuteNonQuery(Sql("DELETE FROM [dbo].[Items] WHERE Id = 1"));
            db.CommitTransaction();
            // A separate IDb sees the committed delete.
            using(var other = DbHelper.Create())
                Assert.Equal(4, other.ExecuteIntScalar(Sql("SELECT COUNT(*) FROM [Items]")));
            // A commit with no open transaction throws.
            Assert.Throws<ApplicationException>(() => db.CommitTransaction());
        }

        [Theory]
        [InlineData(false, true, 0, 3)]
        [InlineData(true, false, 3, 1)]
        public void ExecuteInBatchesRepeatsUntilABatchIsShort(bool stop, bool finished, int left, int batches)
        {
            int calls = 0;
            // Each run deletes at most 2 rows. The callback runs once after each batch, and
            // returning true stops early.
            var sql = Sql("DELETE FROM [dbo].[Items] WHERE Id IN (SELECT Id FROM [dbo].[Items] ORDER BY Id LIMIT 2)");
            // Without stopping, five rows go as 2, 2 and 1, and 3 calls show that no empty fourth
            // batch runs after the short one. The result is true and no rows are left. With stop,
            // the first callback ends it: the result is false, three rows are left and there was
            // one call.
            Assert.Equal(finished, db.ExecuteInBatches(sql, () => ++calls > 0 && stop, IsolationLevel.ReadCommitted));
            Assert.Equal(left, Count());
            Assert.Equal(batches, calls);
            // No transaction is left open in either case.
            Assert.Null(db.Transaction);
        }

        [Fact]
        public void TotalCountCountsPlainGroupedAndDistinctSelects()
        {
            var sql = Select("Name");
            sql.Where.Add(Items.Table.Id, SqlComparisonOperator.GreaterOrEqual, 2);
            // Ids 2 to 5 give 4.
            Assert.Equal(4, db.GetTotalCount(sql, 0));

            // AutoGroup, an explicit GROUP BY and DISTINCT must each count groups rather than
            // rows. The Created values fall in 2024 and 2023, so each gives 2.
            foreach(var grouped in new[] { new SqlSelect(Items.Table) { AutoGroup = true }, new SqlSelect(Items.Table) { GroupBy = { "YEAR(Created)" } }, new SqlSelect(Items.Table) { Distinct = true } })
            {
                grouped.Fields.Add("YEAR(Created)");
                Assert.Equal(2, db.GetTotalCount(grouped, 0));
            }
        }

        [Theory]
        [InlineData(0, 0, null, "1,2,3,4,5", 5)]
        [InlineData(2, 2, "[Name]", "5,1", 5)]
        [InlineData(0, 10, "[Name]", "2,4,5,1,3", 5)]
        public void LoadItemsReturnsOnePageInOrderWithTheTotal(int start, int limit, string order, string ids, int total)
        {
            var request = new DataRequestParams(start, limit);
            if(order != null)
                request.Order.Add(new FieldOrder(order.Split(' ')[0], order.EndsWith(" DESC")));

            // Null is passed as the first argument and the query still runs on the registered
            // database. "[Id]" is the order used when the request has none, hence 1,2,3,4,5 in the
            // first case.
            var result = DataHelper.LoadItems(null, request, Select("Id", "Name"), "[Id]", r => r.GetInt(0));

            Assert.Equal(ids, string.Join(",", result.Data));
            Assert.Equal(total, result.Total);
        }

        [Theory]
        [InlineData(true, 3)]
        [InlineData(false, 5)]
        public void RemoveDataRowsRollsBackWhenTheExtraActionFails(bool extra, int left)
        {
            // Ids 1 and 3 are deleted before the action runs, so it sees 3 rows. If it returns
            // false, the deletion is rolled back and 5 rows remain.
            DataHelper.RemoveDataRows(db, Items.Table, new List<int> { 1, 3 }, d => d.ExecuteIntScalar(Sql("SELECT COUNT(*) FROM [Items]")) == 3 && extra);
            Assert.Equal(left, Count());
            Assert.Null(db.Transaction);
        }

        [Fact]
        public void DatabasePasswordIsReadFromTheCommonConfig()
        {
            Assert.Equal("secret", DbHelper.DatabasePassword);
            WriteConfig(null);
            Assert.Null(DbHelper.DatabasePassword);
        }

        [Fact]
        public void SettingsAreSavedAndLoadedWithEncryptedProperties()
        {
            using(var repository = new TableSettingsRepository())
            {
                var section = new MailSection(repository);
                section.Host.Value = "mail.test";
                section.Account.Value = new Account { User = "admin", Password = "p@ss" };
                Assert.True(section.Save());

                // The row name is the section name "Mail", a dot and the property name.
                var stored = db.ExecuteNStringScalar(Sql("SELECT Value FROM [dbo].[Settings] WHERE Name = 'Mail.Account'"));
                // Only the [Encrypt] Password is stored encrypted; User is stored as plain text.
                Assert.Contains("admin", stored);
                Assert.DoesNotContain("p@ss", stored);

                // A new section reads the stored Host without calling Load.
                Assert.Equal("mail.test", new MailSection(repository).Host.Value);
                var loaded = new MailSection(repository);
                loaded.Load(true);
                Assert.Equal("p@ss", loaded.Account.Value.Password);
                Assert.Equal(new[] { "Account", "Host" }, repository.LoadSettingsFromSection(loaded).Select(p => p.Name).OrderBy(n => n));
                // With another passphrase the password cannot be read back and comes out null,
                // while the Account object is still returned.
                repository.Passphrase = "other";
                Assert.Null(new MailSection(repository).Account.Value.Password);
            }
        }

        class Items : DbTableWithId
        {
            public static readonly Items Table = new Items();

            public override string RawTableName => "Items";
        }

        public class Account
        {
            public string User { get; set; }

            [Encrypt]
            public string Password { get; set; }
        }

        class MailSection : SettingsSection
        {
            public MailSection(SettingsRepository repository) : base(new SectionsAggregate(null, repository))
            {
                // Initialize("Mail") sets the section name that prefixes the stored row names.
                Initialize("Mail");
            }

            public SettingValue<string> Host { get; } = new SettingValue<string>("localhost");

            public EncryptableClassSettingValue<Account> Account { get; } = new EncryptableClassSettingValue<Account>();
        }

        /// <summary>The library's caller: settings as name/value rows of one table.</summary>
        class TableSettingsRepository : DbSettingsRepository
        {
            static SqlSelect Select(IEnumerable<ISettingValue> settings, params string[] fields)
            {
                var sql = new SqlSelect("[dbo].[Settings]");
                foreach(var field in fields)
                    sql.Fields.Add(field);
                // Matches rows by setting name with a string IN list.
                sql.Where.Add("Name", SqlComparisonOperator.In, ValueMode.String, settings.Select(s => s.Name).ToList());
                return sql;
            }

            protected override DataRowReader CreateGetSettingValueReader(IDb db, ISettingValue setting) =>
                db.CreateReader(Select(new[] { setting }, "Value"));

            protected override DataRowReader CreateGetSettingsValuesReader(IDb db, List<ISettingValue> settingsToLoad) =>
                db.CreateReader(Select(settingsToLoad, "Name", "Value"));

            protected override DataRowReader CreateLoadSettingsFromSectionReader(IDb db, SettingsSection section) =>
                db.CreateReader(Select(section.AllSettings, "Name", "Value"));

            protected override void SetSettingValue(IDb db, ISettingValue setting, string passphrase)
            {
                // The delete followed by an insert replaces any earlier row. @name is used by both
                // statements.
                using(var command = db.CreateCommand(Sql("DELETE FROM [dbo].[Settings] WHERE Name = @name; INSERT INTO [dbo].[Settings](Name, Value) VALUES(@name, @value)")))
                {
                    AddParameter(command, "@name", setting.Name);
                    AddParameter(command, "@value", setting.ToString());
                    db.ExecuteNonQuery(command);
                }
            }

            static void AddParameter(IDbCommand command, string name, object value)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = name;
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }
        }
    }
}
