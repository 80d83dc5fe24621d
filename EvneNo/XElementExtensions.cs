namespace EvneNo
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    ///   Provides helper methods for Linq to XML processing
    /// </summary>
    public static class XElementExtensions
    {
        #region Public methods

        /// <summary>
        ///   Gets the attribute value or default.
        /// </summary>
        public static T GetAttributeValue<T>(this XElement element, XName name, T defaultValue = default(T))
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            var attr = element.Attribute(name);
            // A missing or empty attribute gives defaultValue without any conversion.
            if (attr != null && !StringUtility.IsNullOrEmpty(attr.Value))
            {
                return ConversionHelper.GetValueAsType<T>(attr.Value);
            }

            return defaultValue;
        }

        /// <summary>
        ///   Gets the attribute value or default.
        /// </summary>
        public static string GetAttributeValue(this XElement element, XName name, string defaultValue = null)
        {
            // Strings take the same conversion path as other types.
            return element.GetAttributeValue<string>(name, defaultValue);
        }

        /// <summary>
        ///   Gets nullable value of the attrbute
        /// </summary>
        /// <typeparam name="T">Value type to convert to</typeparam>
        public static T? GetAttributeNullableValue<T>(this XElement element, XName name) where T : struct
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            var attr = element.Attribute(name);

            // Unlike GetAttributeValue, an empty attribute is passed to the conversion. Only a
            // missing one gives null.
            return attr == null ? null : new T?(ConversionHelper.GetValueAsType<T>(attr.Value));
        }
        #endregion
    }
}
