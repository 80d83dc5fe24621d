using System;
using System.ComponentModel;

namespace EvneNo
{
    /// <summary>
    /// Contains PropertyChangedEventArgs extension methods
    /// </summary>
    public static class PropertyChangedEventArgsExtensions
    {
        /// <summary>
        /// Determines whether the PropertyName of the specified PropertyChangedEventArgs
        /// Equals the specified name, using case-sensitive ordinal comparison.
        /// </summary>
        /// <param name="e">The PropertyChangedEventArgs to check the PropertyName of.</param>
        /// <param name="name">The name to compare against the PropertyName.</param>
        /// <returns>
        /// True if the PropertyName of the specified <paramref name="e"/> is not null or empty and 
        /// Equals the specified <paramref name="name"/>; otherwise, false.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="e"/> is null. - or - 
        /// <paramref name="name"/> is null.
        /// </exception>
        public static bool IsProperty(this PropertyChangedEventArgs e, string name)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            // An empty PropertyName never matches, even when name is empty. string.Equals(string)
            // is ordinal and case-sensitive.
            return !StringUtility.IsNullOrEmpty(e.PropertyName) && e.PropertyName.Equals(name);
        }
    }
}
