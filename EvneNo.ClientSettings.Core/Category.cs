using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Represents a named group of settings and sub-categories.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class Category<T> : BaseElement where T : BaseSetting, new()
    {
        private SettingCollection<T> settings = new SettingCollection<T>();
        private CategoryCollection<T> categories = new CategoryCollection<T>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Category{T}"/> class.
        /// </summary>
        public Category()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Category{T}"/> class.
        /// </summary>
        /// <param name="name">The name of the category.</param>
        public Category(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets or sets the settings of the category.
        /// </summary>
        [XmlElement("Setting")]
        [DataMember]
        public SettingCollection<T> Settings
        {
            get { return settings; }
            set { settings = value ?? new SettingCollection<T>(); }
        }

        /// <summary>
        /// Gets or sets the sub-categories.
        /// </summary>
        [XmlElement("Category")]
        [DataMember]
        public CategoryCollection<T> Categories
        {
            get { return categories; }
            set { categories = value ?? new CategoryCollection<T>(); }
        }

        /// <summary>
        /// Adds a setting to this category.
        /// </summary>
        /// <param name="setting">The setting to add.</param>
        public void Add(T setting)
        {
            Settings.Add(setting);
            setting.Parent = this;
        }

        /// <summary>
        /// Creates a setting with the given name and adds it to this category.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <returns>The new setting.</returns>
        public T CreateSetting(string name)
        {
            var setting = new T { Name = name };
            Add(setting);
            return setting;
        }

        internal void UpdateHierarchy()
        {
            foreach (var setting in Settings)
            {
                setting.Parent = this;
            }
            foreach (var category in Categories)
            {
                category.Parent = this;
            }
            Categories.UpdateHierarchy(false);
        }
    }
}
