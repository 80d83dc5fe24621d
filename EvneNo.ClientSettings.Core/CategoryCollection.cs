using System.Collections.Generic;
using System.Linq;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// A collection of categories, either the top level of a container or the sub-categories of a category.
    /// </summary>
    public class CategoryCollection<T> : List<Category<T>> where T : BaseSetting, new()
    {
        /// <summary>
        /// Sets the parent of every category and setting below this collection.
        /// </summary>
        /// <param name="isroot">if set to <c>true</c> the categories are top level and get no parent.</param>
        public void UpdateHierarchy(bool isroot)
        {
            foreach (var category in this)
            {
                if (isroot)
                {
                    category.Parent = null;
                }
                category.UpdateHierarchy();
            }
        }

        /// <summary>
        /// Finds the category at the specified path.
        /// </summary>
        /// <returns>The category or null if it does not exist.</returns>
        public Category<T> FindCategory(IList<string> path)
        {
            Category<T> found = null;
            var level = this;
            foreach (var name in path)
            {
                found = level.FirstOrDefault(c => c.Name == name);
                if (found == null)
                {
                    return null;
                }
                level = found.Categories;
            }
            return found;
        }

        /// <summary>
        /// Finds the category at the specified path, creating the missing categories.
        /// </summary>
        /// <returns>The category at the path.</returns>
        public Category<T> EnsureCategory(IList<string> path)
        {
            Category<T> found = null;
            var level = this;
            foreach (var name in path)
            {
                var parent = found;
                found = level.FirstOrDefault(c => c.Name == name);
                if (found == null)
                {
                    found = new Category<T>(name);
                    level.Add(found);
                    found.Parent = parent;
                }
                level = found.Categories;
            }
            return found;
        }

        /// <summary>
        /// Gets the settings of all categories and sub-categories.
        /// </summary>
        public IEnumerable<T> AllSettings()
        {
            return AllCategories().SelectMany(c => c.Settings);
        }

        /// <summary>
        /// Gets all categories and sub-categories, depth first.
        /// </summary>
        public IEnumerable<Category<T>> AllCategories()
        {
            return this.SelectMany(c => new[] { c }.Concat(c.Categories.AllCategories()));
        }

        /// <summary>
        /// Removes the categories that hold no settings and no non-empty sub-categories.
        /// </summary>
        public void RemoveEmptyCategories()
        {
            foreach (var category in this)
            {
                category.Categories.RemoveEmptyCategories();
            }
            RemoveAll(c => c.Settings.Count == 0 && c.Categories.Count == 0);
        }
    }
}
