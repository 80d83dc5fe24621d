// Stand-in for Enterprise Library's configuration sources (Microsoft.Practices.EnterpriseLibrary.Common.Configuration).
using System;
using System.Configuration;
using System.IO;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public interface IConfigurationSource : IDisposable
    {
        ConfigurationSection GetSection(string sectionName);
    }

    /// <summary>Reads the sections of one configuration file, opened on first use.</summary>
    public abstract class FileBasedConfigurationSource : IConfigurationSource
    {
        private readonly string configurationFilepath;
        private System.Configuration.Configuration configuration;

        protected FileBasedConfigurationSource(string configurationFilepath)
        {
            if (string.IsNullOrEmpty(configurationFilepath))
                throw new ArgumentNullException(nameof(configurationFilepath));
            this.configurationFilepath = Path.GetFullPath(configurationFilepath);
        }

        public ConfigurationSection GetSection(string sectionName)
        {
            if (configuration == null)
            {
                if (!File.Exists(configurationFilepath))
                    throw new FileNotFoundException("The configuration file " + configurationFilepath + " could not be found.", configurationFilepath);
                var map = new ExeConfigurationFileMap { ExeConfigFilename = configurationFilepath };
                // The file is read once and kept until Dispose; later edits are not seen, whereas
                // Enterprise Library's file source watches the file and reloads it on change.
                configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            }
            return configuration.GetSection(sectionName);
        }

        public void Dispose()
        {
            configuration = null;
        }
    }

    public class FileConfigurationSource : FileBasedConfigurationSource
    {
        public FileConfigurationSource(string configurationFilepath) : base(configurationFilepath)
        {
        }
    }

    /// <summary>Reads the sections of the program's own configuration file.</summary>
    public class SystemConfigurationSource : IConfigurationSource
    {
        public ConfigurationSection GetSection(string sectionName)
        {
            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).GetSection(sectionName);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Creates the source named in the program configuration's enterpriseLibrary.ConfigurationSource section:
    /// a file source when the entry has a filePath, else an instance of its type.
    /// </summary>
    public static class ConfigurationSourceFactory
    {
        public const string SectionName = "enterpriseLibrary.ConfigurationSource";

        public static IConfigurationSource Create(string name)
        {
            var section = ConfigurationManager.GetSection(SectionName) as ConfigurationSourceSection;
            if (section == null)
                throw new ConfigurationErrorsException("The " + SectionName + " section is not defined.");
            var element = section.Sources[name];
            if (element == null)
                throw new ConfigurationErrorsException("The configuration source " + name + " is not defined.");
            // Any entry with a filePath becomes a FileConfigurationSource whatever its type says,
            // whereas Enterprise Library builds the source from the entry's type.
            if (!string.IsNullOrEmpty(element.FilePath))
                return new FileConfigurationSource(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, element.FilePath));
            return (IConfigurationSource)Activator.CreateInstance(Type.GetType(element.TypeName, true));
        }
    }

    public class ConfigurationSourceSection : ConfigurationSection
    {
        [ConfigurationProperty("sources")]
        public ConfigurationSourceElementCollection Sources => (ConfigurationSourceElementCollection)base["sources"];
    }

    public class ConfigurationSourceElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name => (string)base["name"];

        [ConfigurationProperty("type")]
        public string TypeName => (string)base["type"];

        [ConfigurationProperty("filePath")]
        public string FilePath => (string)base["filePath"];
    }

    public class ConfigurationSourceElementCollection : ConfigurationElementCollection
    {
        public new ConfigurationSourceElement this[string name] => (ConfigurationSourceElement)BaseGet(name);

        protected override ConfigurationElement CreateNewElement()
        {
            return new ConfigurationSourceElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ConfigurationSourceElement)element).Name;
        }
    }
}
