using System.Collections.Generic;
using System.Linq;

namespace EvneNo.Config
{
    /// <summary>
    /// Section with settings values of class (complex) types.
    /// </summary>
    public class ClassSettingValues<T> : SettingsSection where T : class, ISettingObjectValue, new()
    {
        /// <summary>
        /// Creates new instance.
        /// </summary>
        /// <param name="aggregate">Settings aggregate which contains this setting section.</param>
        public ClassSettingValues(ISectionsAggregate aggregate) : base(aggregate, true)
        {
        }

        /// <summary>
        /// Gets or creates new setting.
        /// </summary>
        /// <param name="name">Setting name.</param>
        /// <param name="ensureValueNotNull">If <c>true</c> the method will ensure that the setting's value
        /// is not null. If it is null it will be replaced with a new instance.</param>
        /// <param name="createIfNeeded">Flag indicating whether setting value is to be created
        /// if it does not exist yet. It it does not exist and flag is <c>false</c>, <c>null</c>
        /// is retunred.</param>
        /// <returns>The setting.</returns>
        public ClassSettingValue<T> Get(string name, bool ensureValueNotNull = false, bool createIfNeeded = true)
        {
            // Loading before the lookup lets it find settings already stored in the repository
            // rather than creating a second setting with the same name.
            EnsureInitialized();
            // The cast assumes every setting in this section is a ClassSettingValue<T>. Names are
            // compared with ordinal string equality, and the first match wins.
            var setting = (ClassSettingValue<T>)settings.FirstOrDefault(s => s.RawName == name);
            if (setting == null)
            {
                // A missing setting yields null here even when ensureValueNotNull is true.
                if (!createIfNeeded)
                    return null;

                setting = new ClassSettingValue<T>(false);
                AddNew(setting, name);
            }
            // Only a null value is replaced. An existing value is kept as is.
            if (ensureValueNotNull && setting.Value == null)
                setting.Value = new T();
            return setting;
        }

        /// <summary>
        /// Loads settings value from the underlying repositroy.
        /// </summary>
        protected override void InitializeSettings()
        {
            foreach (var loadedSetting in aggregate.Repository.LoadSettingsFromSection(this))
            {
                var setting = new ClassSettingValue<T>(false);
                AddNew(setting, loadedSetting.Name);
                setting.InitializeValue(loadedSetting.Value);
            }
        }

        /// <summary>
        /// Gets ditionary containing all the settings.
        /// </summary>
        public Dictionary<string, T> GetAsDictionary()
        {
            EnsureInitialized();
            // ToDictionary throws if two settings share a RawName. Settings whose value was never
            // set map to null.
            return settings.ToDictionary(s => s.RawName, s => (T)s.Value);
        }
    }
}
