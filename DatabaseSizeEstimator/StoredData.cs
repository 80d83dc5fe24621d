/*
 * Saves and restores user inputs as an XML data-contract file: row counts per table and
 * variable-column size estimates, along with SimulationData. The constructor captures them from
 * tables, and Restore writes them back by matching Name. Restore sets column sizes before row
 * counts, because setting Rows recalculates each table's Size from those sizes.
 */
namespace DatabaseSizeEstimator
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using EvneNo.Serialization;

    [DataContract(Namespace = "http://www.evneno.com")]
    public class StoredData
    {
        public static StoredData Load(string path)
        {
            var text = File.ReadAllText(path);
            var serializer = new XmlDataContractSerializer<StoredData>();
            return serializer.Read(text);
        }

        public StoredData(List<SqlTable> tables, SimulationData data)
        {
            if (tables == null)
            {
                throw new System.ArgumentNullException("tables");
            }

            SimulationData = data;

            Rows = new Dictionary<string, long>();
            ColumnSizes = new Dictionary<string, int>();
            // Tables without positive rows and columns without a positive estimate are skipped;
            // Restore maps a missing entry back to 0.
            foreach (var t in tables.Where(t => t.Rows > 0))
            {
                // Tables sharing a Name share one entry, and the last one wins.
                Rows[t.Name] = t.Rows;
            }

            // Column sizes are keyed by the full column name, schema and table included
            // ("[dbo].[T].[C]").
            foreach (var c in tables.SelectMany(t => t.Columns).Where(c => !c.IsFixedLength))
            {
                if (c.VariableSizeEstimate > 0)
                {
                    ColumnSizes[c.Name] = c.VariableSizeEstimate;
                }
            }
        }

        [DataMember]
        public SimulationData SimulationData { get; set; }

        [DataMember]
        public Dictionary<string, long> Rows { get; set; }

        [DataMember]
        public Dictionary<string, int> ColumnSizes { get; set; }

        public void Save(string path)
        {
            var serializer = new XmlDataContractSerializer<StoredData>();
            var text = serializer.Write(this);
            File.WriteAllText(path, text);
        }

        public void Restore(List<SqlTable> tables)
        {
            if (tables == null)
            {
                throw new System.ArgumentNullException("tables");
            }

            foreach (var c in tables.SelectMany(t => t.Columns).Where(c => !c.IsFixedLength))
            {
                int size;
                // Columns absent from the file are reset to 0 rather than left as they were.
                c.VariableSizeEstimate = ColumnSizes.TryGetValue(c.Name, out size) ? size : 0;
            }

            foreach (var t in tables)
            {
                long rows;
                // A missing table gets 0 rows, which also sets its Size to 0.
                t.Rows = Rows.TryGetValue(t.Name, out rows) ? rows : 0;
            }
        }
    }
}
