/*
 * Generic name/value holder that serializes both parts as XML attributes and exposes its value
 * untyped through INameValuePair.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using JetBrains.Annotations;

namespace EvneNo {
    [DebuggerDisplay("Name = {Name}, Value = {Value}")]
    public class NameValuePair<T>: INameValuePair {
        [XmlAttribute, DebugLog]
        public string Name { get; set; }

        [XmlAttribute, DebugLog]
        public T Value { get; set; }

        /// <summary>
        /// The untyped setter casts to T, so assigning a value of another type throws
        /// InvalidCastException.
        /// </summary>
        object INameValuePair.Value
        {
            get { return Value; }
            set { Value = (T)value; }
        }

        public NameValuePair() {}

        public NameValuePair(NameValuePair<T> pair) {
            if(pair == null) {
                throw new ArgumentNullException(nameof(pair));
            }
            Name = pair.Name;
            Value = pair.Value;
        }

        public NameValuePair([CanBeNull] string name, T value) {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Returns only the name, so the value never appears in string form.
        /// </summary>
        public override string ToString() {
            return Name;
        }
    }
}
