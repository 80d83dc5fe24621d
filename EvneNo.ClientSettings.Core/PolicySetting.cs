using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Represents a setting within a policy.
    /// </summary>
    public class PolicySetting : BaseSetting, ICloneable<PolicySetting>
    {
        private List<string> values;

        /// <summary>
        /// Initializes a new instance of the <see cref="PolicySetting"/> class.
        /// </summary>
        public PolicySetting() : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolicySetting"/> class.
        /// </summary>
        /// <param name="name">The name of the settting.</param>
        public PolicySetting(string name)
        {
            Name = name;
            values = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolicySetting"/> class.
        /// </summary>
        /// <param name="setting">The <see cref="PolicySetting"/> from which attributes and settings are copied.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="setting"/> is null.</exception>
        public PolicySetting(PolicySetting setting) : base(setting)
        {
            if (setting == null)
            {
                throw new System.ArgumentNullException("setting");
            }

            // The list is copied, so later edits to either setting's values do not reach the
            // other.
            values = setting.values?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Gets or sets the values for the setting.
        /// </summary>
        [XmlElement("Value", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
        public List<string> Values
        {
            get { return values; }
            set { values = value ?? new List<string>(); }
        }

        /// <summary>
        /// Remove this setting from the <see cref="Category{PolicySetting}.Settings"/> collection.
        /// </summary>
        public void Remove()
        {
            // Requires the setting to belong to a category; a setting with no Parent makes this
            // throw.
            Parent.Settings.Remove(this);
        }

        ///<inheritdoc/>
        public override bool IsSpecified()
        {
            return ValuesSpecified;
        }

        /// <summary>
        /// Gets or sets the category that owns a particular setting.
        /// </summary>
        [XmlIgnore]
        new public Category<PolicySetting> Parent
        {
            get { return (Category<PolicySetting>) base.Parent; }
            set { base.Parent = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the value of the setting should be serialized.
        /// </summary>
        [XmlIgnore]
        public bool ValuesSpecified
        {
            // A setting with no values writes no Value elements and counts as not specified.
            get { return !Values.IsEmpty(); }
        }

        /// <summary>
        /// Creates a clone of one setting.
        /// </summary>
        /// <returns>The cloned copy.</returns>
        public PolicySetting Clone()
        {
            return new PolicySetting(this);
        }
    }
}
