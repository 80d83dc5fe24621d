using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// A task that a policy hands to the client.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.example")]
    public class ClientTask
    {
        /// <summary>
        /// Gets or sets the attributes of the task element, kept as read.
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] Attributes { get; set; }

        /// <summary>
        /// Gets or sets the child elements of the task element, kept as read.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Elements { get; set; }
    }
}
