using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Represents a policy that is composed of settings.
    /// </summary>
    public class PolicyContainer : ICloneable<PolicyContainer>
    {
        private CategoryCollection<PolicySetting> categories;

        /// <summary>
        /// Initializes a new instance of the <see cref="PolicyContainer"/> class.
        /// </summary>
        public PolicyContainer()
        {
            // Never null: the setter replaces null with an empty collection too.
            categories = new CategoryCollection<PolicySetting>();
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="PolicyContainer"/> class.
        /// </summary>
        /// <param name="container">The container from which to copy attributes and settings.</param>
        /// <exception cref="ArgumentNullException"><paramref name="container"/> is <c>null</c>.</exception>
        public PolicyContainer(PolicyContainer container) : this()
        {
            if (container == null)
            {
                throw new System.ArgumentNullException("container");
            }

            ContainerType = container.ContainerType;

            // Categories are rebuilt by path and the settings cloned one by one, so the copy
            // shares no category or setting with the source.
            foreach (var category in container.AllCategories())
            {
                var newCategory = Categories.EnsureCategory(category.Path);
                foreach (var setting in category.Settings)
                {
                    newCategory.Add(setting.Clone());
                }
            }
        }

        /// <summary>
        /// Gets or sets the container type for the settings.
        /// </summary>
        /// <value>The type of the container for the settings.</value>
        [XmlAttribute("Type")]
        public ContainerTypes ContainerType { get; set; }

        /// <summary>
        /// Gets or sets the setting categories.
        /// </summary>
        /// <value>The setting categories.</value>
        [XmlElement("Category")]
        public CategoryCollection<PolicySetting> Categories
        {
            get { return categories; }
            set { categories = value ?? new CategoryCollection<PolicySetting>(); }
        }

        /// <summary>
        /// Gets all of the settings within all of the categories.
        /// </summary>
        /// <returns>All of the <see cref="PolicySetting"/>s.</returns>
        public IEnumerable<PolicySetting> AllSettings()
        {
            return Categories.AllSettings();
        }

        /// <summary>
        /// Gets all of the categories.
        /// </summary>
        /// <returns>All of the <see cref="Category{PolicySetting}"/>s.</returns>
        public IEnumerable<Category<PolicySetting>> AllCategories()
        {
            return Categories.AllCategories();
        }

        /// <summary>
        /// Adds a new category.
        /// </summary>
        /// <param name="category">The category to add.</param>
        /// <exception cref="System.ArgumentNullException">The category is null.</exception>
        public void Add(Category<PolicySetting> category)
        {
            if (category == null)
            {
                throw new System.ArgumentNullException("category");
            }

            categories.Add(category);
            // A category added here is top level, so any earlier parent link is cleared.
            category.Parent = null;
        }

        /// <summary>
        /// Creates a clone of the current <see cref="PolicyContainer"/>.
        /// </summary>
        /// <returns>The cloned copy.</returns>
        public PolicyContainer Clone()
        {
            return new PolicyContainer(this);
        }
    }
}
