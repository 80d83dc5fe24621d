namespace EvneNo.ClientSettings.Core
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    ///     Provides functionality to define a base setting.
    /// </summary>
    [XmlType(AnonymousType = true, IncludeInSchema = false)]
    [DataContract(Namespace = "http://www.evneno.example")]
    public abstract class BaseSetting : BaseElement, IEquatable<BaseSetting>
    {
        /// <summary>
        ///     Backing store for Platforms.
        /// </summary>
        private List<SettingPlatform> platforms;

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseSetting" /> class.
        /// </summary>
        protected BaseSetting()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseSetting" /> class.
        /// </summary>
        protected BaseSetting(BaseSetting setting)
            : base(setting)
        {
            // The base constructor copies the inherited state; Assign then copies only the members
            // declared in this class.
            Assign(setting);
        }

        /// <summary>
        ///     Gets or sets the type of the setting.
        /// </summary>
        /// <value>The type of the setting.</value>
        [XmlAttribute("Type")]
        [DataMember]
        public SettingType SettingType { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this setting require a restart of the service.
        /// </summary>
        /// <value><c>True</c> if restart is required; otherwise, <c>false</c>.</value>
        [XmlAttribute("Restart")]
        [DataMember]
        public bool RequiresRestart { get; set; }

        /// <summary>
        ///     Gets or sets a value allowing or preventing multiple values.
        /// </summary>
        /// <value><c>True</c> if value is allowed to be specified multiple times; otherwise, <c>false</c>.</value>
        [XmlAttribute("Multi")]
        [DataMember]
        public bool AllowMultipleValues { get; set; }

        /// <summary>
        ///     Gets or sets the platforms this setting applies to.
        /// </summary>
        /// <value>The platforms.</value>
        [DataMember]
        public List<SettingPlatform> Platforms
        {
            get
            {
                return platforms;
            }

            set
            {
                // A null assignment becomes an empty list, so after any set the getter never
                // returns null.
                platforms = value ?? new List<SettingPlatform>();
            }
        }

        /// <summary>
        ///     Determines if <see cref="P:Platforms" /> should be serialized.
        /// </summary>
        /// <returns><c>true</c> if the collection is not empty; otherwise <c>false</c>.</returns>
        public bool ShouldSerializePlatforms()
        {
            // XmlSerializer calls this by naming convention, so an empty Platforms list is left
            // out of the XML.
            return !Platforms.IsEmpty();
        }

        /// <summary>
        ///     Assigns the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        public void Assign(BaseSetting source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            AllowMultipleValues = source.AllowMultipleValues;
            RequiresRestart = source.RequiresRestart;
            SettingType = source.SettingType;
            // The list reference is shared rather than copied, so a setting built by copying uses
            // the same Platforms list as its source, and changes to that list show in both.
            Platforms = source.Platforms;
        }

        /// <summary>
        ///     Determines if this settings should be used or if the default value for this concrete type should be returned.
        /// </summary>
        /// <returns>Whether or not the value has been specified, or if this is a placeholder.</returns>
        public virtual bool IsSpecified()
        {
            // Subclasses override this to mark a placeholder, so the caller falls back to the
            // type's default value.
            return true;
        }

        #region IEquatable<BaseSetting> Members

        /// <summary>
        ///     Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a BaseSetting becomes null here, so the result is false.
            return Equals(obj as BaseSetting);
        }

        /// <summary>
        ///     Determines whether the specified <see cref="BaseSetting" /> is equal to the current <see cref="BaseSetting" />
        ///     .
        /// </summary>
        /// <param name="other">The <see cref="BaseSetting" /> to compare with the current <see cref="BaseSetting" />.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="BaseSetting" /> is equal to the current
        ///     <see cref="BaseSetting" />; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(BaseSetting other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // These are the same members that GetHashCode combines, so settings that are equal
            // here also get equal hash codes.
            return base.Equals(other)
                   && AllowMultipleValues == other.AllowMultipleValues
                   && RequiresRestart == other.RequiresRestart
                   && SettingType.Equals(other.SettingType)
                   && Platforms.Compare(other.Platforms);
        }

        /// <summary>
        ///     Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // The XOR mix must keep using exactly the members compared in Equals.
            return base.GetHashCode()
                   ^ AllowMultipleValues.GetHashCode()
                   ^ RequiresRestart.GetHashCode()
                   ^ SettingType.GetHashCode()
                   ^ Platforms.CalculateHashCode();
        }

        #endregion
    }
}
