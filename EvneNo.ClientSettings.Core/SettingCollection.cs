using System.Collections.Generic;
using System.Linq;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// The settings of a <see cref="Category{T}"/>.
    /// </summary>
    public class SettingCollection<T> : List<T> where T : BaseSetting
    {
        /// <summary>
        /// Finds the setting with the name of the given element.
        /// </summary>
        /// <returns>The setting or null if it does not exist.</returns>
        public T FindByName(BaseElement element)
        {
            return this.FirstOrDefault(s => s.Name == element.Name);
        }
    }
}
