/*
 * Estimates the bytes an index occupies for its table's current row count. Both paths work out the
 * leaf-row size and rows per page plus the rows per page of upper-level rows, and CalculateSizes
 * turns these into data pages and upper-level pages using the fill factor setting. Clustered
 * leaves hold whole table rows. Non-clustered leaves hold the key, the included columns and a
 * base-row reference built from the table's clustered index, or an 8-byte column on a heap.
 */
namespace DatabaseSizeEstimator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Code base is widely taken from http://technet.microsoft.com/en-us/library/Cc620730.aspx, with some improvements.
    /// </summary>
    public class SqlIndex : SqlElementWithColumns
    {
        public SqlIndex(SqlTable table, string name, bool clustered, bool unique)
            : base(name)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            Table = table;
            Clustered = clustered;
            Unique = unique;
        }

        public SqlTable Table { get; }
        public bool Clustered { get; }
        public bool Unique { get; }

        public long CalculateSize()
        {
            if (Clustered == false)
                return CalculateNonClusteredSize();
            return CalculateClusteredSize();
        }

        private long CalculateClusteredSize()
        {
            // A non-unique clustered index adds one 4-byte variable column to both leaf and
            // upper-level rows.
            var data = Unique ? null : new CalculationData();
            var leafSizes = CalculateRowSizeAndRowsPerPage(Table.Columns, data);

            var colsRowsPerPage = CalculateRowSizeAndRowsPerPage(Columns, data, 7).Second;
            return CalculateSizes(leafSizes, colsRowsPerPage);
        }

        private long CalculateSizes(EvneNo.Pair<long, long> leafSizes, long indexRowsPerPage)
        {
            var rowSize = leafSizes.First;
            var rowsPerPage = leafSizes.Second;
            // This is the rows' worth of space held back by the fill factor: a setting of 80 and a
            // 39-byte row give 8096*20/100/41, about 39.
            var freeRowsPerPage = (FreeBytesPerPage * (100 - Properties.Settings.Default.FillFactor) / 100 / (rowSize + 2));
            var dataPages = (long)Math.Ceiling(Table.Rows / (double)(rowsPerPage - freeRowsPerPage));
            // Example: 10000 rows at 158 usable rows per page give 64 data pages. With 500
            // upper-level rows per page, log base 500 of 64/500 rounds up to 0, so there is one
            // level of ceil(64/500)=1 page, for 8192*65=532480 bytes.
            var indexLevels = (long)(1 + Math.Ceiling(
                Math.Log((double)dataPages / indexRowsPerPage, indexRowsPerPage)));
            long sum = 0;
            for (var i = 1; i <= indexLevels; ++i)
            {
                sum += (long)Math.Ceiling(dataPages / Math.Pow(indexRowsPerPage, i));
            }

            return (TotalBytesPerPage * dataPages) + (TotalBytesPerPage * sum);
        }

        private long CalculateNonClusteredSize()
        {
            Action<CalculationData, List<SqlColumn>> updateData = (data, columns) =>
            {
                if (columns.Count == 0)
                    return;

                data.ColsInc += columns.Count;

                var variableColumns = columns
                    .Where(c => !c.IsFixedLength)
                    .ToList();
                data.VariableColsInc += variableColumns.Count;
                data.VariableColsSizeInc += CalculateColumnsSize(variableColumns);
                data.FixedColsSizeInc += CalculateColumnsSize(columns.Where(c => c.IsFixedLength));
            };

            Func<CalculationData> primaryLeafSizesData = () =>
            {
                var leafData = new CalculationData();
                if (Table.IsHeap)
                {
                    leafData.VariableColsSizeInc = 8;
                }
                else
                {
                    // A unique clustered key needs no extra column, so only its columns missing
                    // from this index's key are added.
                    if (Table.ClusteredIndex.Unique)
                    {
                        leafData.ColsInc = 0;
                        leafData.VariableColsInc = 0;
                        leafData.VariableColsSizeInc = 0;
                    }

                    var extraKeyColumns = Table.ClusteredIndex.Columns
                        .Where(c => !Columns.Contains(c))
                        .ToList();
                    updateData(leafData, extraKeyColumns);
                }

                return leafData;
            };

            // Upper-level rows of a unique index hold just the key; those of a non-unique index
            // also carry the base-row reference.
            var colsRowsPerPage = CalculateRowSizeAndRowsPerPage(Columns, Unique ? null : primaryLeafSizesData(), 7).Second;
            // The leaf level always carries the locator, so both kinds of index start from it.
            var data = primaryLeafSizesData();
            updateData(data, IncludedColumns);
            var leafSizes = CalculateRowSizeAndRowsPerPage(Columns, data, 7);
            return CalculateSizes(leafSizes, colsRowsPerPage);
        }
    }
}
