/*
 * Checks the SQL Server connection-string builder and the round trip of the database password
 * encryption.
 */
using System.Data.SqlClient;
using EvneNo.Data;
using Xunit;

namespace EvneNo.Tests.Data {
    public class DbHelperTests {
        [Fact]
        public void BuildsSafeConnectionStrings() {
            var safe = DbHelper.BuildSafeConnectionString("srv", "db", "c'mon", "p'w\"d;");
            // Quotes inside user and password are doubled and each value is wrapped in single
            // quotes, so ';' and '"' stay part of the password. SqlConnectionStringBuilder reads
            // them back unchanged.
            Assert.Equal("Data Source=srv;Initial Catalog=db;Integrated Security=False;User ID='c''mon';Password='p''w\"d;';Pooling=True", safe);
            var parsed = new SqlConnectionStringBuilder(safe);
            Assert.Equal("c'mon", parsed.UserID);
            Assert.Equal("p'w\"d;", parsed.Password);
            // With integrated security the password is left out, and a null database gives no
            // Initial Catalog.
            Assert.Equal("Data Source=srv;Integrated Security=True;Pooling=True;Encrypt=True;TrustServerCertificate=True",
                DbHelper.BuildSafeConnectionString("srv", null, null, "ignored", true, true));
            Assert.Equal("Data Source=srv;Integrated Security=True",
                DbHelper.CreateConnectionStringWithoutDatabase("Data Source=srv;Initial Catalog=db;Integrated Security=True"));
        }

        [Fact]
        public void EncryptsAndDecryptsTheDatabasePassword() {
            var encrypted = DbHelper.EncryptDatabasePassword("pässword");
            Assert.NotEqual("pässword", encrypted);
            Assert.Equal("pässword", DbHelper.DecryptDatabasePassword(encrypted));
            // An empty password encrypts to null, and null decrypts to null.
            Assert.Null(DbHelper.EncryptDatabasePassword(""));
            Assert.Null(DbHelper.DecryptDatabasePassword(null));
        }
    }
}
