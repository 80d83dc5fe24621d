/*
 * Tests TryUpgrade on a settings class that implements IUpgradeableSettings, with an in-memory
 * provider standing in for the user settings file. The first TryUpgrade is expected to return
 * true, call the provider's Upgrade once, and save NeedsUpgrade as false. A second settings object
 * built afterwards reads false from the same store, and its TryUpgrade returns false without
 * another upgrade. The store and the counter are static because ApplicationSettingsBase creates
 * its own provider from the attribute's type. The test can only reach them through that type, and
 * the second object sees what the first saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using Xunit;

namespace EvneNo.Tests {
    public class SettingsHelperTests {
        // Keeps the settings in memory and counts upgrades, standing for the file of user settings.
        public sealed class MemoryProvider : SettingsProvider, IApplicationSettingsProvider {
            public static readonly Dictionary<string, object> Stored = new Dictionary<string, object>();
            public static int Upgrades;

            public override string ApplicationName { get; set; }

            /// <summary>
            /// ProviderBase.Initialize rejects a null or empty name, so Memory is used when the
            /// settings system passes none.
            /// </summary>
            public override void Initialize(string name, NameValueCollection config) => base.Initialize(name ?? "Memory", config);

            public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection properties) {
                var values = new SettingsPropertyValueCollection();
                foreach (SettingsProperty property in properties) {
                    var value = new SettingsPropertyValue(property);
                    // A property with nothing stored keeps the value built from its
                    // SettingsProperty, so its declared default applies; for NeedsUpgrade that is
                    // True.
                    if (Stored.TryGetValue(property.Name, out var stored))
                        value.PropertyValue = stored;
                    values.Add(value);
                }
                return values;
            }

            public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection values) {
                // Every value in the collection is written back by name, overwriting any earlier
                // entry.
                foreach (SettingsPropertyValue value in values)
                    Stored[value.Name] = value.PropertyValue;
            }

            public SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty property) => throw new NotSupportedException();

            /// <summary>
            /// Reset empties the shared store, which also affects every provider instance since the
            /// dictionary is static.
            /// </summary>
            public void Reset(SettingsContext context) => Stored.Clear();

            /// <summary>
            /// Only counts calls; the test reads this count to see that Upgrade ran exactly once
            /// across both settings objects.
            /// </summary>
            public void Upgrade(SettingsContext context, SettingsPropertyCollection properties) => Upgrades++;
        }

        [SettingsProvider(typeof(MemoryProvider))]
        sealed class Settings : ApplicationSettingsBase, IUpgradeableSettings {
            /// <summary>
            /// The True default makes a fresh store report that an upgrade is needed; once false
            /// has been saved, the stored value wins over the default.
            /// </summary>
            [UserScopedSetting, DefaultSettingValue("True")]
            public bool NeedsUpgrade {
                get => (bool)this["NeedsUpgrade"];
                set => this["NeedsUpgrade"] = value;
            }
        }

        [Fact]
        public void UpgradesOnceAndSavesThatItDid() {
            Assert.True(new Settings().TryUpgrade());
            Assert.Equal(1, MemoryProvider.Upgrades);

            // A new object is built so that NeedsUpgrade is read from the provider's store,
            // showing that TryUpgrade saved it.
            var saved = new Settings();
            Assert.False(saved.NeedsUpgrade);
            Assert.False(saved.TryUpgrade());
            Assert.Equal(1, MemoryProvider.Upgrades);
        }
    }
}
