namespace EvneNo.Serialization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    ///   Provides an access to serialization routines.
    /// </summary>
    public abstract class ObjectSerializer<T> where T : class
    {
        #region Protected members

        protected DataContractSerializer CreateDefaultSerializer(IEnumerable<Type> knownTypes)
        {
            return this.CreateDefaultSerializer(knownTypes, null);
        }

        protected DataContractSerializer CreateDefaultSerializer(IEnumerable<Type> knownTypes, IDataContractSurrogate surrogate)
        {
            // maxItemsInObjectGraph is int.MaxValue, extension data is kept, and
            // preserveObjectReferences is true. Shared references and cycles therefore round-trip
            // as Id/Ref attributes.
            return new DataContractSerializer(typeof(T), knownTypes, int.MaxValue, false, true, surrogate);
        }

        #endregion

        #region Property Serializer

        /// <summary>
        ///   The serializer used to read and write objects.
        /// </summary>
        public XmlObjectSerializer Serializer { get; protected set; }
        #endregion

        #region Public methods

        /// <summary>
        ///   Deserializes the specified value.
        /// </summary>
        public virtual T Deserialize(byte[] value)
        {
            // Null or empty input gives null rather than an exception.
            if (value == null || value.Length == 0)
            {
                return null;
            }

            // Create the reader and return the deserialized fragment
            using (var stream = new MemoryStream(value))
            {
                // Serializer must already be set by the derived class. A root of another type
                // yields null through the as-cast.
                return this.Serializer.ReadObject(stream) as T;
            }
        }

        /// <summary>
        ///   Serializes the specified value.
        /// </summary>
        public virtual byte[] Serialize(T value)
        {
            using (var mem = new MemoryStream())
            {
                this.Serializer.WriteObject(mem, value);

                return mem.ToArray();
            }
        }

        #endregion
    }
}
