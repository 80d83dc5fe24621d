/*
 * Reads query rows through DbRowReader and overrides only the nullable GUID getter, so it can
 * accept several stored forms.
 */
using System;
using System.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    public class SQLiteRowReader : DbRowReader
    {
        protected SQLiteRowReader()
        {
        }

        public SQLiteRowReader(IBaseDb db, ISqlClause sql, CommandBehavior behavior = CommandBehavior.Default)
            : base(db, sql, behavior)
        {
        }

        /// <summary>
        /// Tries the column value in order. Database null or null gives null, and a Guid is
        /// returned as is. A string is null when blank and is otherwise parsed by the Guid
        /// constructor. A byte array goes to Guid(byte[]), which needs 16 bytes. Any other type
        /// yields null, while bad text or a wrong array length throws.
        /// </summary>
        public override Guid? GetNGuid(int index)
        {
            if (this.Reader.IsDBNull(index))
            {
                return null;
            }

            object val = GetValue(index);
            if (val == null)
            {
                return null;
            }

            var guid = val as Guid?;
            if (guid != null)
            {
                return guid;
            }

            var str = val as string;
            if (str != null)
            {
                return StringUtility.IsNullOrWhiteSpace(str) ? (Guid?)null : new Guid(str);
            }

            var bytes = val as byte[];
            if (bytes != null)
            {
                return new Guid(bytes);
            }

            return null;

        }
    }
}
