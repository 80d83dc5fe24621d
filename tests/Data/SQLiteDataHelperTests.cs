/*
 * Runs the SQLite wrapper against a new temporary database file for each test. It covers typed
 * parameters and reader getters, commit and rollback, a transaction left open when the database is
 * disposed, read-only and must-exist opening, and a database encrypted with a key.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using Xunit;

namespace EvneNo.Tests.Data {
    public class SQLiteDataHelperTests : IDisposable {
        readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        /// <summary>
        /// Pooled SQLite connections keep the file open, so the pools are cleared before the file
        /// is deleted.
        /// </summary>
        public void Dispose() {
            SQLiteConnection.ClearAllPools();
            File.Delete(path);
        }

        /// <summary>
        /// The third argument opens the database read-only when true (see
        /// ReadOnlyRefusesWritesAndMustExistRefusesMissingFile). G1 stores a Guid as text and G2 as
        /// bytes, so GetNGuid is tested on both forms.
        /// </summary>
        ISQLiteDb CreateTable(string key = null) {
            var db = SQLiteDataHelper.Create(path, key, false);
            db.ExecuteNonQuery(new SqlSimpleClause("CREATE TABLE T (Id INTEGER PRIMARY KEY, Name TEXT, Amount REAL, Created TEXT, G1 TEXT, G2 BLOB)"));
            return db;
        }

        static int Count(IBaseDb db) {
            using (var reader = db.CreateReader(new SqlSimpleClause("SELECT COUNT(*) FROM T"))) {
                reader.Read();
                // COUNT(*) is read as a 64-bit value and narrowed for the assertions.
                return (int)reader.GetLong(0);
            }
        }

        [Fact]
        public void WritesAndReadsTypedValues() {
            var guid = Guid.NewGuid();
            using (var db = CreateTable()) {
                // The '?' placeholders are positional and take the parameters in the order they
                // are added.
                using (var command = db.CreateCommand(new SqlSimpleClause("INSERT INTO T (Name, Amount, Created, G1, G2) VALUES (?, ?, ?, ?, ?)"))) {
                    SQLiteDataHelper.AddParameter(command, DbType.String).Value = "first";
                    SQLiteDataHelper.AddParameter(command, DbType.Double).Value = 2.5;
                    SQLiteDataHelper.AddParameter(command, DbType.String).Value = "2024-02-29 13:14:15";
                    SQLiteDataHelper.AddParameter(command, DbType.String).Value = guid.ToString();
                    SQLiteDataHelper.AddParameter(command, DbType.Binary).Value = guid.ToByteArray();
                    Assert.Equal(1, command.ExecuteNonQuery());
                }
                Assert.Equal(1, db.ExecuteNonQuery(new SqlSimpleClause("INSERT INTO T (Name) VALUES ('second')")));

                using (var reader = db.CreateReader(new SqlSimpleClause("SELECT Id, Name, Amount, Created, G1, G2 FROM T ORDER BY Id"))) {
                    Assert.IsType<SQLiteRowReader>(reader);
                    Assert.True(reader.Read());
                    Assert.Equal(1L, reader.GetLong(0));
                    Assert.Equal("first", reader.GetString(1));
                    Assert.Equal(2.5, reader.GetNDouble(2));
                    Assert.Equal(new DateTime(2024, 2, 29, 13, 14, 15), SQLiteDataHelper.ParseDate(reader.GetString(3)));
                    Assert.Equal(guid, reader.GetNGuid(4));
                    Assert.Equal(guid, reader.GetNGuid(5));
                    // The second row set only Name, so the typed getters must cope with NULL
                    // columns.
                    Assert.True(reader.Read());
                    // The N getters give null for NULL.
                    Assert.Null(reader.GetNDouble(2));
                    Assert.Null(reader.GetNGuid(4));
                    // GetEString gives an empty string instead.
                    Assert.Equal(string.Empty, reader.GetEString(3));
                    Assert.False(reader.Read());
                }
                var schema = SqlHelper.GetSchema(db, "T");
                Assert.Equal(6, schema.Count);
                Assert.Equal("Id", schema[0].First);
                Assert.Equal(typeof(long), schema[0].Second);
                // Id is an INTEGER PRIMARY KEY and maps to a non-nullable long. The REAL column
                // maps to a nullable double.
                Assert.Equal(typeof(double?), schema[2].Second);
            }
        }

        [Fact]
        public void CommitsRollsBackAndCompacts() {
            using (var db = CreateTable()) {
                db.BeginTransaction();
                db.ExecuteNonQuery(new SqlSimpleClause("INSERT INTO T (Name) VALUES ('kept')"));
                db.CommitTransaction();
                db.BeginTransaction();
                db.ExecuteNonQuery(new SqlSimpleClause("INSERT INTO T (Name) VALUES ('dropped')"));
                db.RollbackTransaction();
                // The second argument makes this transaction commit when the database is disposed.
                // The count of 2 below ("kept" and "on dispose", without "dropped") depends on
                // that.
                db.BeginTransaction(IsolationLevel.ReadCommitted, true);
                db.ExecuteNonQuery(new SqlSimpleClause("INSERT INTO T (Name) VALUES ('on dispose')"));
            }
            using (var db = SQLiteDataHelper.Create(path, null, false, mustExist: true)) {
                Assert.Equal(2, Count(db));
                db.ExecuteNonQuery(new SqlSimpleClause("DELETE FROM T"));
                // Compacting after the delete must leave the table usable and empty.
                db.Compact();
                Assert.Equal(0, Count(db));
            }
        }

        [Fact]
        public void ReadOnlyRefusesWritesAndMustExistRefusesMissingFile() {
            CreateTable().Dispose();
            using (var db = SQLiteDataHelper.Create(path, null, true)) {
                Assert.Equal(0, Count(db));
                Assert.Throws<SQLiteException>(() => db.ExecuteNonQuery(new SqlSimpleClause("INSERT INTO T (Name) VALUES ('x')")));
            }
            // With mustExist, a missing file throws instead of creating a new database.
            Assert.Throws<FileNotFoundException>(() => SQLiteDataHelper.Create(path + ".missing", null, false, mustExist: true));
        }

        [Fact]
        public void KeyedDatabaseOpensOnlyWithItsKey() {
            CreateTable("k3y").Dispose();
            using (var db = SQLiteDataHelper.Create(path, "k3y", false))
                Assert.Equal(0, Count(db));
            using (var db = SQLiteDataHelper.Create(path, null, false))
                Assert.Contains("not a database", Assert.Throws<SQLiteException>(() => Count(db)).Message);
        }
    }
}
