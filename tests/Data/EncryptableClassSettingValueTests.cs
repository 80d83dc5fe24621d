using System.Collections.Generic;
using EvneNo.Config;
using EvneNo.Data;
using Xunit;

namespace EvneNo.Tests.Data {
    public class EncryptableClassSettingValueTests {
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
