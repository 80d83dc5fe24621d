/*
 * Holds a table's columns, indexes and row count, and keeps Size as its estimated bytes. Setting
 * Rows recalculates Size by summing each index's estimate. Data pages are added only for a heap,
 * since clustered leaves already hold whole rows.
 */
namespace DatabaseSizeEstimator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EvneNo;

    /// <summary>
    /// Code base is widely taken from http://technet.microsoft.com/en-us/library/Cc620730.aspx, with some improvements.
    /// </summary>
    public class SqlTable : SqlElementWithColumns
    {
        private readonly Lazy<SqlIndex> clusteredIndex;

        private long rows;
        private long size;

        public SqlTable(string name)
            : base(name)
        {
            Indexes = new List<SqlIndex>();
            // The clustered index is looked up on first use and then cached, so indexes must be
            // added before Rows is set or ClusteredIndex or IsHeap is read.
            clusteredIndex = new Lazy<SqlIndex>(() => Indexes.OneOrDefault(i => i.Clustered), false);
        }

        public long Rows
        {
            get
            {
                return rows;
            }

            set
            {
                // Setting Rows always recalculates Size, since column sizes may have changed even
                // when the count has not.
                ChangeProperty("Rows", ref rows, value);
                CalculateSize();
            }
        }

        public List<SqlIndex> Indexes { get; }
        public SqlIndex ClusteredIndex => clusteredIndex.Value;
        public bool IsHeap => ClusteredIndex == null;

        public long Size
        {
            get { return size; }
            set { ChangeProperty("Size", ref size, value); }
        }

        public long CalculateSize()
        {
            // Zero rows short-circuit to a Size of 0 without asking the indexes.
            if (Rows == 0)
            {
                Size = 0;
                return 0;
            }

            var size = Indexes.Aggregate(0L, (current, el) => el.CalculateSize() + current);
            if (IsHeap)
            {
                size += CalculateHeapSize();
            }

            Size = size;
            return size;
        }

        private long CalculateHeapSize()
        {
            // Heap rows use the default overhead and no fill factor: 1000 rows at 197 per page
            // take 6 pages, or 49152 bytes.
            var leafDataSizeAndRows = CalculateRowSizeAndRowsPerPage(Columns, null);
            var rowsPerPage = leafDataSizeAndRows.Second;
            return TotalBytesPerPage * (long)Math.Ceiling(Rows / (double)rowsPerPage);
        }
    }
}
