/*
 * Models one column of a SqlTable and works out its per-row size for estimation. The constructor
 * fixes Size for fixed-length types from a per-type table. Variable-length columns keep Size 0
 * until VariableSizeEstimate is set; that setter stores the estimate and calls UpdateSize, which
 * converts it using the EstimatesInCharacters setting, the Unicode types and IsEncrypted. The
 * IDataErrorInfo indexer runs the data-annotation attributes, such as MaxLengthValidator against
 * Max, so a bound view can show errors per property.
 */
namespace DatabaseSizeEstimator
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Data;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;

    using EvneNo.Data;

    /// <summary>
    /// The debugger shows the display name, the SQL type and the current size, for example "[Int]
    /// (4)" after the name of an Int column.
    /// </summary>
    [DebuggerDisplay("{DisplayName} [{Type}] ({Size})")]
    public class SqlColumn : SqlElement, IDataErrorInfo
    {
        int variableSizeEstimate;
        int size;

        public SqlColumn(SqlTable table, string name, SqlDbType type, bool isNullable = false, int? max = null)
            : base(name)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            this.Table = table;
            this.Type = type;
            this.Max = max;
            this.IsNullable = isNullable;

            // Only fixed-length types get a size here; variable types, Xml included, keep Size 0
            // until VariableSizeEstimate is assigned.
            if (this.IsFixedLength)
            {
                switch (type)
                {
                    case SqlDbType.BigInt:
                        this.Size = 8;
                        break;
                    case SqlDbType.Bit:
                        this.Size = 1;
                        break;
                    case SqlDbType.DateTime:
                        this.Size = 8;
                        break;
                    case SqlDbType.Decimal:
                        // This table gives no size for the fixed-length types that throw
                        // NotSupportedException, so constructing a column of such a type throws.
                        throw new NotSupportedException();
                    case SqlDbType.Float:
                        throw new NotSupportedException();
                    case SqlDbType.Image:
                        throw new NotSupportedException();
                    case SqlDbType.Int:
                        this.Size = 4;
                        break;
                    case SqlDbType.Money:
                        throw new NotSupportedException();
                    case SqlDbType.NText:
                        throw new NotSupportedException();
                    case SqlDbType.Real:
                        throw new NotSupportedException();
                    case SqlDbType.UniqueIdentifier:
                        this.Size = 16;
                        break;
                    case SqlDbType.SmallDateTime:
                        this.Size = 4;
                        break;
                    case SqlDbType.SmallInt:
                        this.Size = 2;
                        break;
                    case SqlDbType.SmallMoney:
                        throw new NotSupportedException();
                    case SqlDbType.Text:
                        throw new NotSupportedException();
                    case SqlDbType.Timestamp:
                        this.Size = 8;
                        break;
                    case SqlDbType.TinyInt:
                        this.Size = 1;
                        break;
                    case SqlDbType.Variant:
                        throw new NotSupportedException();
                    case SqlDbType.Udt:
                        throw new NotSupportedException();
                    case SqlDbType.Structured:
                        throw new NotSupportedException();
                    case SqlDbType.Date:
                        this.Size = 3;
                        break;
                    case SqlDbType.Time:
                        this.Size = 5;
                        break;
                    case SqlDbType.DateTime2:
                        throw new NotSupportedException();
                    case SqlDbType.DateTimeOffset:
                        this.Size = 10;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("type");
                }
            }
        }

        public SqlTable Table { get; private set; }

        public SqlDbType Type { get; }

        public int? Max { get; private set; }

        public bool IsFixedLength
        {
            get
            {
                // Xml is excluded explicitly, so it counts as variable length and takes its size
                // from VariableSizeEstimate.
                return !EvneNo.Data.SqlBuilder.SqlTypeDefinition.IsVariableLengthType(this.Type) && this.Type != SqlDbType.Xml;
            }
        }

        public bool IsNullable { get; private set; }

        /// <summary>
        /// Setting IsEncrypted does not recompute Size; call UpdateSize afterwards for the change
        /// to take effect.
        /// </summary>
        public bool IsEncrypted { get; set; }

        public int Size
        {
            get
            {
                return this.size;
            }

            private set
            {
                this.ChangeProperty("Size", ref this.size, value);
            }
        }

        [MaxLengthValidator]
        public int VariableSizeEstimate
        {
            get
            {
                return this.variableSizeEstimate;
            }

            set
            {
                // Fixed-length columns take their size only from the constructor table, so any
                // write here throws, even a write of the current value.
                if (this.IsFixedLength)
                {
                    throw new InvalidOperationException("The size cannot be changed for this column.");
                }

                this.ChangeProperty("VariableSizeEstimate", ref this.variableSizeEstimate, value);
                // UpdateSize must run after the field is stored, because it reads
                // VariableSizeEstimate.
                this.UpdateSize();
            }     
        }

        public void UpdateSize()
        {
            if (this.IsFixedLength)
            {
                return;
            }

            // With the setting off, the estimate is already counted as bytes and no encryption
            // padding is applied.
            if (Properties.Settings.Default.EstimatesInCharacters == false)
            {
                this.Size = this.VariableSizeEstimate;
                return;
            }

            // The Unicode character types take two bytes per character, so an estimate of 10 gives
            // Size 20; encryption padding is not applied to these types.
            if (this.Type == SqlDbType.NVarChar || this.Type == SqlDbType.NChar)
            {
                this.Size = 2 * this.VariableSizeEstimate;
            }
            else if (this.IsEncrypted)
            {
                // Encrypted non-Unicode values are doubled and then padded to the next multiple of
                // 8: an estimate of 5 gives 10, then 10 + 8 - 2 = 16. An exact multiple still
                // gains 8, so an estimate of 4 gives 8, then 16.
                int size = 2 * this.VariableSizeEstimate;
                this.Size = size + 8 - size % 8;
            }
            else
            {
                this.Size = this.VariableSizeEstimate;
            }
        }    

        string IDataErrorInfo.Error => null;

        /// <summary>
        /// Lets the view show what the validation attributes (MaxLengthValidator) report.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                var results = new List<ValidationResult>();
                // columnName must name a public property of this type, since its value is read by
                // reflection before the attributes on it are checked.
                Validator.TryValidateProperty(this.GetType().GetProperty(columnName).GetValue(this), new ValidationContext(this) { MemberName = columnName }, results);
                // Only the first failing result is shown; null tells the binding that the property
                // is valid.
                return results.Count == 0 ? null : results[0].ErrorMessage;
            }
        }
    }
}
