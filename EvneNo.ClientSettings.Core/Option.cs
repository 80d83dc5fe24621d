using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Describes a setting option (i.e., a checkbox setting only has two options: "true" and "false").
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example")]
    public class Option : ICloneable<Option>
    {
        private List<SettingPlatform> platforms;

        /// <summary>
        /// Initializes a new instance of the <see cref="Option"/> class.
        /// </summary>
        public Option()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Option"/> class.
        /// </summary>
        /// <param name="option">The <see cref="Option"/> from which attributes are copied.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="option"/> is null.</exception>
        public Option(Option option)
        {
            if (option == null)
            {
                throw new System.ArgumentNullException("option");
            }

            Default = option.Default;
            Explanation = option.Explanation;
            Name = option.Name;
            Value = option.Value;
            // The list is copied, so a clone and its source keep their own platforms.
            Platforms = option.Platforms?.ToList();
        }

        /// <summary>
        /// Gets or sets the internal representation of the option.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the user-displayed name of the option.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value whether the current option is the default for the setting.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public string Default { get; set; }

        /// <summary>
        /// Gets or sets the platforms on which this setting is valid.
        /// </summary>
        [DataMember]
        public List<SettingPlatform> Platforms
        {
            get { return platforms; }
            set { platforms = value ?? new List<SettingPlatform>(); }
        }

        /// <summary>
        /// Gets or sets an explanation of the choice for end-users.
        /// </summary>
        [XmlElement]
        [DataMember]
        public string Explanation { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Option"/> is selected by default.
        /// </summary>
        [XmlIgnore]
        public bool IsDefault
        {
            // Only the text "true" in any case counts; a null Default means not the default.
            get { return StringUtility.EqualsIgnoreCase(Default, "true"); }
        }

        /// <summary>
        /// Returns a value that indicates whether the Platforms collection should be serialized.
        /// </summary>
        public bool ShouldSerializePlatforms()
        {
            // Platforms can be null on an option made by the default constructor, as it never sets
            // the list.
            return !Platforms.IsEmpty();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>The cloned copy.</returns>
        public Option Clone()
        {
            return new Option(this);
        }
    }
}
