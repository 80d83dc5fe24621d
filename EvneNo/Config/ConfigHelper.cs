using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using EvneNo.Security;
using EvneNo.Unity;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Unity;
using Unity.Injection;

namespace EvneNo.Config
{
    /// <summary>
    /// Configuration file helper.
    /// </summary>
    public static class ConfigHelper
    {
        #region common config

        /// <summary>
        /// The name of the common config registration.
        /// </summary>
        public const string CommonConfigRegistryName = "Common";

        /// <summary>
        /// The name of the app setting section.
        /// </summary>
        public const string AppSettingSectionName = "appSettings";

        /// <summary>
        /// The name of the connection strings setting section.
        /// </summary>
        public const string ConnectionStringsSectionName = "connectionStrings";

        /// <summary>
        /// The name of the encryption provider for secure sections in configuration files.
        /// </summary>
        /// <remarks>
        /// Make sure to see the RsaProtectedConfigurationProvider for more information.
        /// </remarks>
        public const string ConfigProtectionProvider = "RsaProtectedConfigurationProvider";

        /// <summary>
        /// The detector.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "We only need to create the instance and keep the reference to it.")]
        private static readonly ConfigurationUnityRegistrationDetector detector = new ConfigurationUnityRegistrationDetector();

        /// <summary>
        /// The common configuration source locker.
        /// </summary>
        private static readonly object commonConfigurationSourceLocker = new object();

        /// <summary>
        /// The current common configuration source
        /// </summary>
        private static IConfigurationSource commonConfigurationSource;

        /// <summary>
        /// Watcher for common config to reload if it changes on file.
        /// </summary>
        private static FileSystemWatcher commonConfigWatcher;

        /// <summary>
        /// The current app settings.
        /// </summary>
        private static IAppSettings currentAppSettings;

        /// <summary>
        /// Registers a file based configuration source for changes.
        /// </summary>
        /// <param name="path">The configuration source path.</param>
        public static void RegisterFileConfigurationSource(string path)
        {
            UnityContainerProvider.Instance.RegisterType<IConfigurationSource, FileConfigurationSource>(CommonConfigRegistryName, new InjectionConstructor(path));
        }

        /// <summary>
        /// Creates the common configuration source.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "appSettings")]
        private static IConfigurationSource CreateCommonConfigurationSource()
        {
            string configFile;
            try
            {
                // A rebuilt source creates a new watcher below, so the old one is disposed first;
                // otherwise both would keep raising resets for the same file.
                DisposeConfigWatcher();

                // The disposer owns the new source until Detach hands it to the caller, so a throw
                // from the section check or the watcher setup disposes it instead of leaking it.
                using (var source = new Disposer<IConfigurationSource>())
                {
                    // A source registered under "Common" in the container wins; only when none
                    // resolves is one built from the configuration by that name.
                    var config = source.Object = UnityContainerProvider.TryResolve<IConfigurationSource>(UnityContainerProvider.Instance, CommonConfigRegistryName) ?? ConfigurationSourceFactory.Create(CommonConfigRegistryName);

                    var appSettings = config.GetSection(AppSettingSectionName) as AppSettingsSection;
                    if (appSettings == null)
                    {
                        throw new ApplicationException("The " + AppSettingSectionName + " section is not defined in the default configuration file.");
                    }

                    // The cached app settings are swapped together with the source, so
                    // GetAppSettingsValue always reads from the source that CommonSource returns.
                    currentAppSettings = new SectionAppSettings(appSettings);

                    configFile = GetPathForFileConfigurationSource(config);
                    if (!StringUtility.IsNullOrEmpty(configFile))
                    {
                        // The watcher is only created for file-based sources; when the path lookup
                        // returns null or empty, edits to the file are not picked up until
                        // something else resets the source.
                        commonConfigWatcher = new FileSystemWatcher(Path.GetDirectoryName(configFile), Path.GetFileName(configFile));
                        // Changed, Created and Deleted all lead to the same reset, so the next
                        // read rebuilds the source and the app settings; an editor that replaces
                        // the file by delete and create is covered as well.
                        FileSystemEventHandler handler = (sender, e) => ResetCommonConfigurationSource();
                        commonConfigWatcher.Changed += handler;
                        commonConfigWatcher.Created += handler;
                        commonConfigWatcher.Deleted += handler;
                        commonConfigWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
                        commonConfigWatcher.EnableRaisingEvents = true;
                    }

                    return source.Detach();
                }
            }
            catch (ConfigurationErrorsException e)
            {
                ExceptionHelper.LogException(e);
            }
            catch (FileNotFoundException e)
            {
                ExceptionHelper.LogException(e);
            }

            // Only configuration errors and a missing file fall back to the program's own
            // appSettings and the system source; any other exception, including the missing
            // section one above, propagates to the caller and leaves the source unset.
            currentAppSettings = new ConfigAppSettings(ConfigurationManager.AppSettings);
            return new SystemConfigurationSource();
        }

        /// <summary>
        /// Ensures that the common source config is correct, creating it if needed.
        /// </summary>
        private static void EnsureCommonSource()
        {
            // Unlocked fast path; the second null check inside the lock keeps two threads from
            // both building a source and its watcher.
            if (commonConfigurationSource != null)
                return;

            lock (commonConfigurationSourceLocker)
            {
                if (commonConfigurationSource == null)
                    commonConfigurationSource = CreateCommonConfigurationSource();
            }
        }

        /// <summary>
        /// Base configuration source that can be loaded using <see cref="ConfigHelper"/>.
        /// </summary>
        /// <value>The default source.</value>
        public static IConfigurationSource CommonSource
        {
            get
            {
                // Under the lock, so a reset from the watcher thread cannot drop the source
                // between the ensure call and the return.
                lock (commonConfigurationSourceLocker)
                {
                    EnsureCommonSource();
                    return commonConfigurationSource;
                }
            }
        }

        /// <summary>
        /// Resets the common configuration source.
        /// </summary>
        private static void ResetCommonConfigurationSource()
        {
            // Called from the watcher thread and from container registrations; the source is only
            // dropped here and is rebuilt lazily on the next access.
            if (commonConfigurationSource == null)
                return;

            DisposeConfigSource();
        }

        /// <summary>
        /// Retrieves the path for file configuration source.
        /// </summary>
        /// <returns></returns>
        public static string GetPathForFileConfigurationSource()
        {
            return GetPathForFileConfigurationSource(CommonSource);
        }

        /// <summary>
        /// Retrieves the path for file configuration source.
        /// </summary>
        /// <returns></returns>
        public static string GetPathForFileConfigurationSource(IConfigurationSource source)
        {
            var fileSource = source as FileBasedConfigurationSource;
            if (fileSource == null)
                return null;

            // The file path is read from a private field by reflection; if the field is not found
            // the result is null, which callers treat as "not file-based".
            return typeof(FileBasedConfigurationSource)
                .GetField("configurationFilepath", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.GetValue(fileSource) as string;
        }

        /// <summary>
        /// Opens configuration at the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Configuration</returns>
        public static System.Configuration.Configuration OpenConfiguration(string path)
        {
            ExeConfigurationFileMap map;

            // A null map makes OpenMappedExeConfiguration open the program's own configuration
            // file instead of a mapped one.
            if (StringUtility.IsNullOrEmpty(path))
                map = null;
            else
            {
                map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = path;
            }

            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Opens the utility configuration.
        /// </summary>
        /// <param name="fallback">if set to <c>true</c> [fall back to default source of file locations].</param>
        /// <returns>Configuration</returns>
        public static System.Configuration.Configuration OpenCommonConfiguration(bool fallback)
        {
            try
            {
                // With a non-file-based common source the path is null, so this opens the
                // program's own configuration rather than failing.
                System.Configuration.Configuration config = OpenConfiguration(GetPathForFileConfigurationSource());
                if (config != null)
                {
                    return config;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogException(ex);
            }

            // Without fallback, a failure to open the common file returns null after it is logged,
            // so callers must check for null.
            if (!fallback)
            {
                return null;
            }

            try
            {
                return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the app settings configuration value.
        /// </summary>
        /// <param name="key">Configuration key.</param>
        /// <returns>Configuration value.</returns>
        /// <exception cref="System.ApplicationException">If configuration value does not exist.</exception>
        public static string GetAppSettingsValue(string key)
        {
            return GetAppSettingsValue(key, true);
        }

        /// <summary>
        /// Gets the app settings configuration value.
        /// </summary>
        /// <param name="key">Configuration key.</param>
        /// <param name="required">If <c>true</c> exception will be thrown if configuration key does not exist.</param>
        /// <returns>
        /// Configuration value.
        /// </returns>
        /// <exception cref="System.ApplicationException">If configuration value does not exist and is required to.</exception>
        public static string GetAppSettingsValue(string key, bool required)
        {
            EnsureCommonSource();

            var value = currentAppSettings[key];
            // A key that is present but empty counts as missing: it throws when required and
            // otherwise returns an empty string, never null.
            if (string.IsNullOrEmpty(value))
            {
                if (required)
                    throw new ApplicationException(string.Format(CultureInfo.CurrentCulture, "The {0} value is not defined in the Common.config file or is empty.", key));

                return string.Empty;
            }

            return value;
        }

        /// <summary>
        /// Gets section.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path">The path.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <param name="config">The config.</param>
        /// <returns></returns>
        /// <exception cref="ApplicationException">If the source does not exist.</exception>
        public static T GetSection<T>(string path, string sectionName, out System.Configuration.Configuration config) where T : ConfigurationSection
        {
            config = OpenConfiguration(path);
            return GetSection<T>(config, sectionName);
        }

        /// <summary>
        /// Gets the section.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="config">The config.</param>
        /// <param name="sectionName">Name of the section.</param>
        /// <returns></returns>
        /// <exception cref="System.ApplicationException"></exception>
        public static T GetSection<T>(this System.Configuration.Configuration config, string sectionName) where T : ConfigurationSection
        {
            // Written as an extension method, so a null receiver reaches this check instead of
            // failing inside GetSection.
            if (config == null)
                throw new ArgumentNullException("config");

            // A section that exists but is of another type than T is reported the same way as a
            // missing one.
            T settings = config.GetSection(sectionName) as T;
            if (settings == null)
                throw new ApplicationException(string.Format(CultureInfo.CurrentCulture, "The {0} section group could not be read.", sectionName));

            return settings;
        }

        /// <summary>
        /// Gets the active directory configuration.
        /// </summary>
        /// <returns></returns>
        public static IActiveDirectoryConfiguration GetActiveDirectoryConfiguration()
        {
            return UnityContainerProvider.Resolve<IActiveDirectoryConfiguration>();
        }

        /// <summary>
        /// Gets the authentication configuration.
        /// </summary>
        /// <returns></returns>
        public static IAuthConfiguration GetAuthConfiguration()
        {
            return UnityContainerProvider.Resolve<IAuthConfiguration>();
        }

        /// <summary>
        /// Gets the authentication provider.
        /// </summary>
        /// <returns></returns>
        public static AuthProvider GetAuthProvider()
        {
            return UnityContainerProvider.Resolve<AuthProvider>();
        }

        /// <summary>
        /// Changes the configuration source.
        /// </summary>
        /// <param name="path">The path of the source configuration to change.</param>
        /// <remarks>Change signifies registering a file configuration source based off the path, or restting to default <see cref="CommonConfigRegistryName"/> if path is null or empty.</remarks>
        public static void ChangeConfigSource(string path)
        {
            // Pooled connections opened with settings from the old source are cleared before the
            // source is switched, so new connections use the new settings.
            System.Data.SqlClient.SqlConnection.ClearAllPools();

            if (StringUtility.IsNullOrEmpty(path))
            {
                // The instance registration below is what triggers the registration detector,
                // which resets the cached source; Detach leaves the new source alive because the
                // container now holds it.
                using (var source = new Disposer<IConfigurationSource>())
                {
                    source.Object = ConfigurationSourceFactory.Create(CommonConfigRegistryName);
                    UnityContainerProvider.Instance.RegisterInstance(CommonConfigRegistryName, source.Object);
                    source.Detach();
                }
            }
            else
            {
                // A null or empty path restores the default "Common" source; any other path
                // registers a file source, which is opened on the next access.
                RegisterFileConfigurationSource(path);
            }
        }

        /// <summary>
        /// Disposes the config source in a thread safe manner.
        /// </summary>
        private static void DisposeConfigSource()
        {
            lock (commonConfigurationSourceLocker)
            {
                if (commonConfigurationSource != null)
                {
                    // The field is set to null while still under the lock, so the next
                    // EnsureCommonSource builds a new source instead of returning a disposed one.
                    // A source the container holds as its instance is left to the container, since
                    // the next EnsureCommonSource resolves that same object again.
                    if (!UnityContainerProvider.Instance.Registrations.Any(r => r.RegisteredType == typeof(IConfigurationSource) && r.Name == CommonConfigRegistryName && r.LifetimeManager.GetValue() == commonConfigurationSource))
                        commonConfigurationSource.Dispose();
                    commonConfigurationSource = null;
                }
            }
        }

        /// <summary>
        /// Disposes the config watcher.
        /// </summary>
        private static void DisposeConfigWatcher()
        {
            // This does not take the lock; it is called from inside the create path, which already
            // holds it, and from Dispose.
            if (commonConfigWatcher != null)
            {
                commonConfigWatcher.Dispose();
                commonConfigWatcher = null;
            }
        }

        /// <summary>
        /// Performs configuration cleanup.
        /// </summary>
        public static void Dispose()
        {
            // The watcher is stopped first so a late file event cannot trigger a reset while the
            // source is being disposed.
            DisposeConfigWatcher();
            DisposeConfigSource();
        }

        /// <summary>
        /// Interface used to provide a common way to address settings for App.config and custom sections that don't
        /// require property declaration.
        /// </summary>
        private interface IAppSettings
        {
            /// <summary>
            /// Gets the <see cref="System.String"/> with the specified key.
            /// </summary>
            string this[string key] { get; }
        }

        /// <summary>
        /// Class to abstract working with settings declared in sections.
        /// </summary>
        private class SectionAppSettings : IAppSettings
        {
            private readonly AppSettingsSection section;

            public SectionAppSettings(AppSettingsSection section)
            {
                this.section = section;
            }

            public string this[string key]
            {
                // A missing key gives null, which matches the NameValueCollection-based fallback.
                get { return section.Settings[key]?.Value; }
            }
        }

        /// <summary>
        /// Class to abstract working with settings in App.config.
        /// </summary>
        private class ConfigAppSettings : IAppSettings
        {
            private readonly NameValueCollection settings;

            public ConfigAppSettings(NameValueCollection settings)
            {
                this.settings = settings;
            }

            public string this[string key]
            {
                get { return settings[key]; }
            }
        }

        /// <summary>
        /// Class that resets the common configuration source when a configuration registration occurs.
        /// </summary>
        private class ConfigurationUnityRegistrationDetector : CommonConfigRegistrationDetector
        {
            /// <summary>
            /// Called when [registration].
            /// </summary>
            protected override void OnRegistration()
            {
                // Any configuration registration in the container drops the cached source, so a
                // newly registered "Common" source is picked up on the next read.
                ResetCommonConfigurationSource();
            }
        }

        #endregion common config
    }
}
