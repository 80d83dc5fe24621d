/*
 * Converts between objects and XML text using XmlSerializer. Reading parses the string into an
 * XDocument and deserializes it through a node reader; it returns the type's default for empty
 * input or a root element that does not match T. Writing serializes into a memory stream with
 * empty namespace prefixes, rewinds it and loads it back as an XDocument, whose string form the
 * Serialize overloads return.
 */
namespace EvneNo.Serialization
{
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    public static class Serializer
    {
        public static T Deserialize<T>(string xml)
        {
            if (StringUtility.IsNullOrEmpty(xml))
            {
                return default(T);
            }

            return Deserialize<T>(XDocument.Parse(xml));
        }

        public static T Deserialize<T>(XNode doc)
        {
            if (doc == null)
            {
                return default(T);
            }

            var serializer = new XmlSerializer(typeof(T));
            using (var reader = doc.CreateReader())
            {
                // CanDeserialize checks the root element against T, so a mismatched document
                // yields default instead of throwing.
                return serializer.CanDeserialize(reader) ? (T)serializer.Deserialize(reader) : default(T);
            }
        }

        public static XDocument ToXmlDocument(object obj)
        {
            return ToXmlDocument(obj, Encoding.UTF8);
        }

        public static XDocument ToXmlDocument(object obj, Encoding encodingType)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException("obj");
            }

            using (var ms = new MemoryStream())
            {
                using (var xsw = new XmlTextWriter(ms, encodingType))
                {
                    var serializer = new XmlSerializer(obj.GetType());
                    var xmlnsEmpty = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace keeps the serializer from
                    // adding its default xsi and xsd declarations to the root.
                    xmlnsEmpty.Add(string.Empty, string.Empty);
                    serializer.Serialize(xsw, obj, xmlnsEmpty);
                    // Rewind so the reader starts from the first written byte rather than the end
                    // of the stream.
                    xsw.BaseStream.Seek(0, SeekOrigin.Begin);
                    using (var xr = XmlReader.Create(xsw.BaseStream))
                    {
                        return XDocument.Load(xr);
                    }
                }
            }
        }

        public static string Serialize(object obj)
        {
            return ToXmlDocument(obj).ToString();
        }

        /// <summary>
        /// XDocument.ToString leaves out the XML declaration, so the encoding only affects the
        /// intermediate bytes.
        /// </summary>
        public static string Serialize(object obj, Encoding encodingType)
        {
            return ToXmlDocument(obj, encodingType).ToString();
        }
    }
}
