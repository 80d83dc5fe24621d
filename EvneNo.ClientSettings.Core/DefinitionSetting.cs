using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Defines a valid client setting, its options and its default value.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.example")]
    public class DefinitionSetting : BaseSetting
    {
        private List<Option> options = new List<Option>();

        /// <summary>
        /// Gets or sets the options the setting may take.
        /// </summary>
        [XmlElement("Option")]
        [DataMember]
        public List<Option> Options
        {
            get { return options; }
            set { options = value ?? new List<Option>(); }
        }

        /// <summary>
        /// Gets a value indicating whether the setting has options.
        /// </summary>
        [XmlIgnore]
        public bool OptionsSpecified
        {
            get { return !Options.IsEmpty(); }
        }

        /// <summary>
        /// Gets or sets the default value of a setting without options.
        /// </summary>
        [XmlAttribute("Default")]
        [DataMember]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the setting is documented for administrators.
        /// </summary>
        [XmlAttribute("AdminGuide")]
        [DataMember]
        public bool IsInAdminGuide { get; set; }
    }
}
