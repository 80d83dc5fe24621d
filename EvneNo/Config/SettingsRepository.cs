using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace EvneNo.Config
{
    /// <summary>
    /// Implements base abstration for settings repositories.
    /// </summary>
    public abstract class SettingsRepository : IDisposable
    {
        // Locker used in Get/Set methods.
        private readonly object locker = new object();

        /// <summary>
        /// Raised when a settings repository is reset.
        /// </summary>
        public event TypedEventHandler<SettingsRepository> Reset;

        /// <summary>
        /// Raised when a settings repository was reset.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1713:EventsShouldNotHaveBeforeOrAfterPrefix",
            Justification = "Past tense is Reset and we already have that event.")]
        public event TypedEventHandler<SettingsRepository> AfterReset;

        /// <summary>
        /// Gets or sets pass phrase.
        /// </summary>
        public string Passphrase
        {
            get;
            set;
        }

        /// <summary>
        /// Loads <see cref="ISettingValue"/> instances from the underlying repository. The values
        /// are introduced into specified setting this repository belongs to.
        /// </summary>
        /// <param name="forceAll">Flag indiciating whether all settings are loaded. If this flag
        /// is <c>false</c>, only those for which no value has udpated yet, are loaded. If this
        /// flag is <c>true</c>, all settings are loaded even if they already have been loaded.</param>
        /// <param name="section">Setting section to load.</param>
        public void Load(bool forceAll, SettingsSection section)
        {
            Load(forceAll, new[] { section });
        }

        /// <summary>
        /// Loads <see cref="ISettingValue"/> instances from the underlying repository. The values
        /// are introduced into specified settings that this repository belongs to.
        /// </summary>
        /// <param name="forceAll">Flag indiciating whether all settings are loaded. If this flag
        /// is <c>false</c>, only those for which no value has udpated yet, are loaded. If this
        /// flag is <c>true</c>, all settings are loaded even if they already have been loaded.</param>
        /// <param name="sectionsToLoad">Setting sections to load.</param>
        public void Load(bool forceAll, IEnumerable<SettingsSection> sectionsToLoad)
        {
            if (sectionsToLoad == null)
                throw new ArgumentNullException("sectionsToLoad");

            // Load values from the repository.
            var settingsToLoad = sectionsToLoad
                .SelectMany(s => (forceAll ?
                    s.AllSettings :
                    s.AllSettings.Where(sett => !sett.HasValue)))
                .ToList();
            // An empty selection returns without taking the lock or calling GetSettingValues. The
            // HasValue filter above runs outside the lock.
            if (settingsToLoad.Count == 0)
                return;

            lock (locker)
            {
                // Per its contract, the implementation must set Value on every setting in the
                // list. Any setting it leaves without a value is reset below.
                GetSettingValues(settingsToLoad);

                // Handle settings for which no value was retrieved.
                foreach (var setting in settingsToLoad)
                {
                    // Settings still without a value after the fetch are reset. With forceAll,
                    // modified settings are reset too, so unsaved changes are discarded.
                    if (!setting.HasValue || (forceAll && setting.Modified))
                        setting.Reset();
                }
            }
        }

        /// <summary>
        /// Saves all modified settings in the specified section to the underlying repository.
        /// The values modified shall be committed.
        /// </summary>
        /// <param name="section">Section to save.</param>
        /// <returns>Returns <c>true</c> when the settings were successfully saved, <c>false</c>
        /// otherwise. If no settings were modified <c>null</c> is returned.</returns>
        public bool? Save(SettingsSection section)
        {
            return Save(new[] { section });
        }

        /// <summary>
        /// Saves all modified settings in the specified sections to the underlying repository.
        /// The values modified shall be committed.
        /// </summary>
        /// <param name="sectionsToSave">Sections to save.</param>
        /// <returns>Returns <c>true</c> when the settings were successfully saved, <c>false</c>
        /// otherwise. If no settings were modified <c>null</c> is returned.</returns>
        public virtual bool? Save(IEnumerable<SettingsSection> sectionsToSave)
        {
            // Get settings to save.
            List<ISettingValue> settings;
            // Selecting, saving and committing happen under the same lock as Load, so a load
            // cannot run between the save and the commit.
            lock (locker)
            {
                // A null sectionsToSave throws here, before the try, so that exception reaches the
                // caller instead of being logged.
                settings = sectionsToSave
                    .SelectMany(s => s.AllSettings.Where(p => p.Modified))
                    .ToList();
                // Null means nothing was modified. It is kept distinct from false, which means the
                // save failed.
                if (settings.Count == 0)
                    return null;

                // Save modified values.
                try
                {
                    // The whole batch is written first and committed only afterwards. An exception
                    // from Save or from any Commit goes to the catch, which rejects every setting
                    // in the batch.
                    Save(settings);
                    settings.ForEach(s => s.Commit());
                    return true;
                }
                catch (Exception ex)
                {
                    settings.ForEach(s => s.Reject()); // Values reset to original state.

                    // Failures are logged and reported as false, not rethrown.
                    HandleException(ex);

                    return false;
                }
            }
        }

        /// <summary>
        /// Handles exception that occured during a save.
        /// </summary>
        /// <param name="ex">Exception.</param>
        protected static void HandleException(Exception ex)
        {
            // A failure while logging is swallowed, so Save still returns false rather than
            // throwing from the catch block.
            try
            {
                ExceptionHelper.LogException(ex, "Saving of global settings failed.", null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets actual values for all setting values specified. <see cref="ISettingValue.Value"/> must be set
        /// for all setting values the settings were provided for.
        /// </summary>
        protected abstract void GetSettingValues(List<ISettingValue> settingsToLoad);

        /// <summary>
        /// Gets setting value from the repository. If the value has not been created yet (a first attempt to read the
        /// value is made), <see cref="GetSettingValue"/> may return <c>false</c>, indicating no value has
        /// been stored yet.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <param name="value">Returned value.</param>
        /// <returns><c>True</c> if the settings value was returned. False otherwise</returns>
        public abstract bool GetSettingValue(ISettingValue setting, out string value);

        /// <summary>
        /// Saves modified setting values to the repository.
        /// </summary>
        /// <param name="settings">Setting values modified.</param>
        protected abstract void Save(IEnumerable<ISettingValue> settings);

        /// <summary>
        /// Loads setting values for the specified section.
        /// </summary>
        /// <param name="section">Section to load.</param>
        /// <returns>Values loaded.</returns>
        public abstract List<NameStringValuePair> LoadSettingsFromSection(SettingsSection section);

        /// <summary>
        /// Raises <see cref="Reset"/> and <see cref="AfterReset"/> events.
        /// </summary>
        protected void RaiseResetEvents()
        {
            // All Reset handlers run before any AfterReset handler.
            Reset.Call(this);
            AfterReset.Call(this);
        }

        #region IDisposable

        /// <summary>
        /// Dispose (release) all unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose (release) unmanaged and, optionally, managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; 
        /// false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}
