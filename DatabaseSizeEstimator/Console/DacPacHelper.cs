namespace EvneNo.Console.Data
{
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Reads the schema model (model.xml) of a data-tier package (.dacpac, a zip file).
    /// </summary>
    public static class DacPacHelper
    {
        static readonly XNamespace ModelNamespace = "http://schemas.microsoft.com/sqlserver/dac/Serialization/2012/02";

        public static readonly XName ElementXName = ModelNamespace + "Element";
        public static readonly XName RelationshipXName = ModelNamespace + "Relationship";
        public static readonly XName EntryXName = ModelNamespace + "Entry";
        public static readonly XName PropertyXName = ModelNamespace + "Property";
        public static readonly XName ReferencesXName = ModelNamespace + "References";

        /// <summary>
        /// Gives the Model element of the first *.dacpac in the directory.
        /// </summary>
        public static void LoadModel(out XElement model, string directory)
        {
            var path = Directory.GetFiles(directory, "*.dacpac").First();
            using (var archive = new ZipArchive(File.OpenRead(path)))
            using (var stream = archive.GetEntry("model.xml").Open())
            {
                model = XDocument.Load(stream).Root.Element(ModelNamespace + "Model");
            }
        }
    }
}
