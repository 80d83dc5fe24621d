/*
 * Base for named elements in a tree: each keeps a parent link and a path of names from the root,
 * rebuilt when Parent is assigned. Equality needs matching Name and Path, while ordering compares
 * names only, ignoring case.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.ClientSettings.Core
{
    [DebuggerDisplay("{Name}")]
    [DataContract(Namespace = "http://www.evneno.com")]
    public abstract class BaseElement : IEquatable<BaseElement>, IComparable
    {
        private BaseElement parent;
        /// <summary>
        /// Starts empty so Path is not null before Parent is set.
        /// </summary>
        private string[] path = new string[0];
        [XmlAttribute]
        [DataMember]
        public String Name { get; set; }

        public override Boolean Equals(Object obj) => Equals(obj as BaseElement);

        protected BaseElement() { }
        /// <summary>
        /// The copy shares the source's path array rather than cloning it.
        /// </summary>
        protected BaseElement(BaseElement element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            parent = element.parent;
            path = element.path;
            Name = element.Name;
        }

        [XmlIgnore]
        public String[] Path {
            get => path;
            private set => path = value ?? new string[0];
        }
        [XmlIgnore]
        public BaseElement Parent
        {
            get => parent;
            // The path is a snapshot, so set Name first; later renames or ancestor moves don't
            // refresh it. A parent path [root, a] with Name "b" gives [root, a, b], and a null
            // parent gives [Name].
            set
            {
                parent = value;
                if (value == null)
                    Path = new[] {Name};
                else
                {
                    path = new string[parent.Path.Length + 1];
                    Array.Copy(parent.Path, path, parent.Path.Length);
                    path[parent.Path.Length] = Name;
                }
            }
        }
        public Boolean Equals(BaseElement other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Name == other.Name && Path.Compare(other.Path);
        }

        /// <summary>
        /// Hashing on Name alone stays consistent with Equals, which also requires equal names.
        /// </summary>
        public override Int32 GetHashCode() => Name.GetHashCode();

        public int CompareTo(Object obj) => CompareTo(obj as BaseElement);
        public int CompareTo(BaseElement obj)
        {
            // A non-null element sorts before null.
            if (obj == null)
                return -1;
            return String.Compare(Name, obj.Name, true);
        }
        /// <summary>
        /// Object.Equals handles nulls and identical references before calling the typed Equals.
        /// </summary>
        public static Boolean operator ==(BaseElement el1, BaseElement el2) => Equals(el1, el2);
        public static Boolean operator !=(BaseElement el1, BaseElement el2) => !(el1 == el2);

        /// <summary>
        /// With a null left side the lifted comparison yields false for both &lt; and &gt;.
        /// </summary>
        public static Boolean operator <(BaseElement el1, BaseElement el2) => el1?.CompareTo(el2) < 0;
        public static Boolean operator >(BaseElement el1, BaseElement el2) => el1?.CompareTo(el2) > 0;
    }
}
