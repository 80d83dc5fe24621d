/*
 * Base for tables and indexes that holds key and included columns and estimates row size and rows
 * per page. CalculateRowSizeAndRowsPerPage sums fixed and variable column sizes and adds any extra
 * columns described by a CalculationData. It returns the pair for derived classes to turn into
 * page counts.
 */
namespace DatabaseSizeEstimator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SqlElementWithColumns : SqlElement
    {
        /// <summary>
        /// Rows are packed into 8096 usable bytes, while page counts are turned into bytes at the
        /// full 8192.
        /// </summary>
        protected const int FreeBytesPerPage = 8096;
        protected const int TotalBytesPerPage = 8192;

        public SqlElementWithColumns(string name)
            : base(name)
        {
            Columns = new List<SqlColumn>();
            IncludedColumns = new List<SqlColumn>();
        }

        public List<SqlColumn> Columns { get; private set; }
        public List<SqlColumn> IncludedColumns { get; private set; }

        /// <summary>
        /// Returns row size in bytes as First and rows per page as Second; indexes pass a row
        /// overhead of 7 instead of the default 4.
        /// </summary>
        protected static EvneNo.Pair<long, long> CalculateRowSizeAndRowsPerPage(
            List<SqlColumn> columns, CalculationData data, int rowOverhead = 4)
        {
            if (columns == null)
            {
                throw new ArgumentNullException("columns");
            }

            var colsCount = columns.Count;
            var variableColumns = columns
                .Where(c => !c.IsFixedLength)
                .ToList();
            var variableColsCount = variableColumns.Count;
            var variableColsSize = CalculateColumnsSize(variableColumns);
            var fixedColsSize = CalculateColumnsSize(columns.Where(c => c.IsFixedLength));

            // A null data adds nothing; otherwise its increments stand for columns stored in the
            // row but absent from the list.
            if (data != null)
            {
                colsCount += data.ColsInc;
                variableColsCount += data.VariableColsInc;
                variableColsSize += data.VariableColsSizeInc;
                fixedColsSize += data.FixedColsSizeInc;
            }

            // Example: two 4-byte fixed columns and one 20-byte variable column give 2+2+20=24
            // here, a null bitmap of 2+(3+7)/8=3, a row size of 8+24+3+4=39 and 8096/41=197 rows
            // per page.
            var variableColumnsOverhead = variableColsCount > 0
                ? (2 + ((variableColsCount * 2) + variableColsSize))
                : 0;
            var nullBitmap = 2 + ((colsCount + 7) / 8);
            var rowSize = fixedColsSize + variableColumnsOverhead + nullBitmap + rowOverhead;

            var rowsPerPage = FreeBytesPerPage / (rowSize + 2);
            // A row wider than the page still counts as one per page, so callers never divide by
            // zero.
            if (rowsPerPage == 0)
            {
                rowsPerPage = 1;
            }

            return new EvneNo.Pair<long, long>(rowSize, rowsPerPage);
        }

        protected static long CalculateColumnsSize(IEnumerable<SqlColumn> columns)
        {
            return columns.Aggregate(0, (current, el) => el.Size + current);
        }

        /// <summary>
        /// The defaults describe one extra 4-byte variable-length column, which non-unique indexes
        /// use unchanged.
        /// </summary>
        protected class CalculationData
        {
            public CalculationData(int variableColumnsSizeInc = 4, int colsInc = 1, int variableColsInc = 1)
            {
                ColsInc = colsInc;
                VariableColsInc = variableColsInc;
                VariableColsSizeInc = variableColumnsSizeInc;
            }

            public int ColsInc { get; set; }

            public int VariableColsInc { get; set; }

            public long FixedColsSizeInc { get; set; }

            public long VariableColsSizeInc { get; set; }
        }
    }
}
