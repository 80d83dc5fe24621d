using System.Collections.Generic;
using System.Data.SqlClient;
using EvneNo.Config;
using EvneNo.Data;
using Xunit;

namespace EvneNo.Tests.Data {
    public class DbHelperTests {
        [Fact]
        public void BuildsSafeConnectionStrings() {
            var safe = DbHelper.BuildSafeConnectionString("srv", "db", "c'mon", "p'w\"d;");
            Assert.Equal("Data Source=srv;Initial Catalog=db;Integrated Security=False;User ID='c''mon';Password='p''w\"d;';Pooling=True", safe);
            var parsed = new SqlConnectionStringBuilder(safe);
            Assert.Equal("c'mon", parsed.UserID);
            Assert.Equal("p'w\"d;", parsed.Password);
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
            Assert.Null(DbHelper.EncryptDatabasePassword(""));
            Assert.Null(DbHelper.DecryptDatabasePassword(null));
        }

        [Fact]
        public void DatabasePasswordIsNullWhenNotConfigured() {
            Assert.Null(DbHelper.DatabasePassword);
        }

        public class Login {
            public string User { get; set; }
            [Encrypt]
            public string Password { get; set; }
        }

        class MemoryRepository : SettingsRepository {
            public readonly Dictionary<string, string> Stored = new Dictionary<string, string>();
            protected override void GetSettingValues(List<ISettingValue> settingsToLoad) { }
            public override bool GetSettingValue(ISettingValue setting, out string value) => Stored.TryGetValue(setting.Name, out value);
            protected override void Save(IEnumerable<ISettingValue> settings) {
                foreach (var setting in settings)
                    Stored[setting.Name] = setting.ToString();
            }
            public override List<NameStringValuePair> LoadSettingsFromSection(SettingsSection section) => new List<NameStringValuePair>();
        }

        class Section : SettingsSection {
            public Section(ISectionsAggregate aggregate) : base(aggregate) { }
            public EncryptableClassSettingValue<Login> Login { get; } = new EncryptableClassSettingValue<Login>();
        }

        class Settings : SectionsAggregate {
            public Settings(SettingsRepository repository) : base(null, repository) {
                Main = new Section(this);
                Initialize();
            }
            public Section Main { get; }
        }

        [Fact]
        public void EncryptSettingPropertiesAreStoredEncrypted() {
            var repository = new MemoryRepository { Passphrase = "phrase" };
            var settings = new Settings(repository);
            settings.Main.Login.Value = new Login { User = "sa", Password = "secret" };
            Assert.True(settings.Save());

            var stored = repository.Stored["Main.Login"];
            Assert.Contains("sa", stored);
            Assert.DoesNotContain("secret", stored);
            Assert.Equal("secret", settings.Main.Login.Value.Password);
            Assert.Equal("secret", new Settings(repository).Main.Login.Value.Password);
            repository.Passphrase = "other";
            Assert.Null(new Settings(repository).Main.Login.Value.Password);
        }
    }
}
