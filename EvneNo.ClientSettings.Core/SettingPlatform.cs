using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// A platform on which a setting or an option applies.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.example")]
    public class SettingPlatform
    {
        /// <summary>
        /// Gets or sets the platform.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public Platform Platform { get; set; }

        ///<inheritdoc/>
        public override bool Equals(object obj)
        {
            var other = obj as SettingPlatform;
            return other != null && Platform == other.Platform;
        }

        ///<inheritdoc/>
        public override int GetHashCode()
        {
            return Platform.GetHashCode();
        }
    }
}
