using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using EvneNo.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Represents the definitions from which the valid client configuration settings are defined.
    /// </summary>
    [XmlRoot("SettingDefinitions", IsNullable = false)]
    public class Definitions
    {
        /// <summary>
        /// Never null: the constructor and the setter both replace null with an empty collection.
        /// </summary>
        private CategoryCollection<DefinitionSetting> categories;

        /// <summary>
        /// Loads the definitions from the specified file path.
        /// </summary>
        /// <param name="filePath">The file from which to load the definitions.</param>
        /// <returns>A <see cref="Definitions"/> instance loaded from the file.</returns>
        public static Definitions FromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("path is null or empty.", "filePath");
            }

            // Checked here so a missing file fails as an argument error before any XML is parsed.
            if (!File.Exists(filePath))
            {
                throw new ArgumentException("path cannot be found.", "filePath");
            }

            XDocument doc = XDocument.Load(filePath);

            return FromXDocument(doc);
        }

        /// <summary>
        /// Loads the definitions from the specified xml string.
        /// </summary>
        /// <param name="xml">The xml loaded from which to load the definitions.</param>
        /// <returns>A <see cref="Definitions"/> instance loaded from the string.</returns>
        public static Definitions FromXmlString(string xml)
        {
            XDocument doc = XDocument.Parse(xml);

            return FromXDocument(doc);
        }

        private static Definitions FromXDocument(XDocument doc)
        {
            // Deserialization sets no parent links, so they are rebuilt before the definitions are
            // handed out.
            var defs = Serializer.Deserialize<Definitions>(doc);

            if (defs == null)
            {
                return null;
            }

            // Without this step each category's Parent stays unset, and path lookups through the
            // hierarchy would not work.
            defs.UpdateHierarchy();
            return defs;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Definitions"/> class.
        /// </summary>
        public Definitions()
        {
            categories = new CategoryCollection<DefinitionSetting>();
        }

        /// <summary>
        /// Gets or sets the categories that are valid in the policy.
        /// </summary>
        [XmlElement("Category")]
        public CategoryCollection<DefinitionSetting> Categories
        {
            get { return categories; }
            // Assigning null leaves an empty collection, so callers never have to test for null.
            set { categories = value ?? new CategoryCollection<DefinitionSetting>(); }
        }

        /// <summary>
        /// Adds a new category.
        /// </summary>
        /// <param name="category">The category to add.</param>
        /// <exception cref="ArgumentNullException">The category is null.</exception>
        public void Add(Category<DefinitionSetting> category)
        {
            if (category == null)
            {
                throw new ArgumentNullException("category");
            }

            categories.Add(category);
            // Categories added directly here are top level, so any earlier parent link is cleared.
            category.Parent = null;
        }

        /// <summary>
        /// Gets or sets the date and time the definitions were last updated.
        /// </summary>
        [XmlAttribute]
        public Int64 Version { get; set; }

        /// <summary>
        /// Saves this instance of <see cref="Definitions"/> to the specified file path.
        /// </summary>
        /// <param name="filePath">The file path to which to save the definitions.</param>
        /// <param name="overwrite">A value indicating whether to overwrite the existing file if one exists.</param>
        public void Save(string filePath, bool overwrite)
        {
            if (File.Exists(filePath) && !overwrite)
            {
                throw new IOException("Unable to save file. The file exists and overwrite is false.");
            }

            // Version is stamped just before writing, so every save records a new value even when
            // nothing else changed.
            Version = VersionHelper.GetNewVersion();
            var doc = Serializer.ToXmlDocument(this);
            doc.Save(filePath);
        }

        /// <summary>
        /// Updates the parent hierarchy of the categories.
        /// </summary>
        public void UpdateHierarchy()
        {
            Categories.UpdateHierarchy(isroot: true);
        }

        /// <summary>
        /// Serialize the object to an xml string.
        /// </summary>
        /// <returns>Xml string representing the object.</returns>
        public string Serialize()
        {
            return Serializer.Serialize(this);
        }
    }
}
