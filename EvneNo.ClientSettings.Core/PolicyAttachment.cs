using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// Content of a given type that is attached to a policy.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.example")]
    public class PolicyAttachment : ICloneable<PolicyAttachment>
    {
        /// <summary>
        /// Gets or sets the type of the attachment.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public PolicyAttachmentType Type { get; set; }

        /// <summary>
        /// Gets or sets the date and time the attachment was last modified.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public long Version { get; set; }

        /// <summary>
        /// Gets or sets the content of the attachment.
        /// </summary>
        [DataMember]
        public string Content { get; set; }

        /// <summary>
        /// Determines whether the given attachment stands for the same element as this one.
        /// </summary>
        public bool AreElementsEqual(PolicyAttachment other)
        {
            return other != null && Type == other.Type;
        }

        /// <summary>
        /// Creates a copy without the content.
        /// </summary>
        /// <returns>The cloned copy.</returns>
        public PolicyAttachment Clone()
        {
            return new PolicyAttachment { Type = Type, Version = Version };
        }
    }
}
