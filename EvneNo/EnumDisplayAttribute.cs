/*
 * Attaches a title, an optional description and a display flag to enum fields.
 */
using System;

namespace EvneNo {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumDisplayAttribute: Attribute {
        public EnumDisplayAttribute(string title, bool display = true)
            : this(title, null, display) { }

        public EnumDisplayAttribute(string title, string description, bool display = true) {
            if(title == null) {
                throw new ArgumentNullException(nameof(title));
            }
            Title = title;
            Description = description;
            Display = display;
        }

        /// <summary>
        /// Leaves Title and Description null and sets only the display flag. The other constructors
        /// require a non-null title.
        /// </summary>
        public EnumDisplayAttribute(bool display) {
            Display = display;
        }

        public string Title { get; private set; }
        public string Description { get; private set; }
        public bool Display { get; private set; }
    }
}
