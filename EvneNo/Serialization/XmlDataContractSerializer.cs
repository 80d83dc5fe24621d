namespace EvneNo.Serialization
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    ///   Performs XML data contract serialization and deserialization
    /// </summary>
    /// <typeparam name="T">Target object type for serialization and deserialization</typeparam>
    /// <remarks>Uses UTF8 encoding.</remarks>
    public class XmlDataContractSerializer<T> : ObjectSerializer<T> where T : class
    {
        #region Constructors

        /// <summary>
        /// No known types: only T and the types it references directly are recognized.
        /// </summary>
        public XmlDataContractSerializer() : this(null)
        {
        }

        public XmlDataContractSerializer(IEnumerable<Type> knownTypes)
        {
            this.Serializer = this.CreateDefaultSerializer(knownTypes);
        }

        #endregion

        #region Public methods

        /// <summary>
        ///   Serializes the specified value to string.
        /// </summary>
        public string Write(T value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Serialize returns UTF-8 bytes. Read reverses this with the same encoding.
            return Encoding.UTF8.GetString(this.Serialize(value));
        }

        /// <summary>
        ///   Deserializes the from the specified value.
        /// </summary>
        public T Read(string value)
        {
            // Null or empty text gives null without calling the serializer.
            return StringUtility.IsNullOrEmpty(value) ? null : this.Deserialize(Encoding.UTF8.GetBytes(value));
        }
        #endregion
    }
}
