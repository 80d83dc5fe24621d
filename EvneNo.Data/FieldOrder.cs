/*
 * Pairs a field with a sort direction and renders it for ORDER BY, where ascending adds no
 * keyword. For example, new FieldOrder("Name", true) gives "Name DESC", and new FieldOrder("Name")
 * gives "Name".
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Data
{
    /// <summary>
    /// One item of an ORDER BY list.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = Namespaces.DataContract)]
    public class FieldOrder
    {
        public FieldOrder()
        {
        }

        public FieldOrder( string field, bool descending = false )
        {
            Field = field;
            Descending = descending;
        }

        [DataMember]
        public string Field { get; set; }

        /// <summary>
        /// Ascending is the default, so false is left out when serialized and reads back as false.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool Descending { get; set; }

        public override string ToString()
        {
            return Descending ? Field + " DESC" : Field;
        }
    }
}
