using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace EvneNo.Data.SqlBuilder
{
    /// <summary>
    /// A class that provides a nice, FluentSql interface to
    /// create a SQL INSERT statement.
    /// </summary>
    public class SqlInsert : ISqlClause
    {
        //Constructors:

        /// <summary>
        /// Constructs a new instance of the SqlInsert class given the specified
        /// <see cref="DbTable"/> instance.
        /// </summary>
        /// <param name="table">The <see cref="DbTable"/> to use for the SqlInsert.</param>
        public SqlInsert(DbTable table)
            : this(table, false)
        {
        }

        /// <summary>
        /// Constructs a new instance of the SqlInsert class given the specified
        /// table name.
        /// </summary>
        /// <param name="tableName">The name of the table to insert a record into.</param>
        public SqlInsert(String tableName)
            : this(tableName, false)
        { }

        /// <summary>
        /// Constructs a new instance of the SqlInsert class given the specified
        /// <see cref="SqlTable"/> instance. All the columns in the table 
        /// will be automatically filled in for an insert.
        /// </summary>
        /// <param name="table">The <see cref="SqlTable"/> whose columns are inserted.</param>
        public SqlInsert(SqlTable table)
            : this(TypeHelper.ValidateNull(table).TableName, false)
        {
            if (table == null) throw new ArgumentNullException("table");

            // fill in all the complete details of the dbtable.
            foreach (SqlTableColumn column in table.Columns)
            {
                AddField(column.Name, (object)null); // set the value to null which will force it into the null token.
            }
        }

        /// <summary>
        /// Constructs a new instance of the SqlInsert class given the specified
        /// <see cref="DbTable"/> instance.
        /// </summary>
        /// <param name="table">The <see cref="DbTable"/> to use for the SqlInsert.</param>
        /// <param name="addSelectId">Indicates whether to return the IDENTITY of the row inserted.</param>
        public SqlInsert(DbTable table, Boolean addSelectId)
            : this(table?.TableName, addSelectId) { }

        /// <summary>
        /// Created only when Output is first read, so an INSERT whose Output is never touched emits
        /// no OUTPUT clause. Built without thread safety, so the first read of Output must not race
        /// between threads.
        /// </summary>
        private readonly Lazy<SqlOutput> output = new Lazy<SqlOutput>(() => new SqlOutput("inserted"), false);

        /// <summary>
        /// Constructs a new instance of the SqlInsert class given the specified
        /// table name.
        /// </summary>
        /// <param name="tableName">The name of the table to insert a record into.</param>
        /// <param name="addSelectId">Indicates whether to return the IDENTITY of the row inserted.</param>
        public SqlInsert(String tableName, Boolean addSelectId)
        {
            // Check parameters:
            if (String.IsNullOrEmpty(tableName)) throw new ArgumentNullException("tableName");

            // Init state:
            this.TableName = tableName;

            // Fields is get-only and set only here, so it is never null, and the SqlTable
            // constructor can add columns to it right after chaining here.
            this.Fields = new List<SqlInsertField>();
            this.AddSelectId = addSelectId;
        }

        //Properties:

        /// <summary>
        /// Gets or sets the flag that indicates whether an additional SELECT statement
        /// will be included to return the new identity of the row that was inserted.
        /// This is set to false by default.
        /// </summary>
        public Boolean AddSelectId { get; set; }

        private String tableName;

        /// <summary>
        /// Gets or sets the name of the table to insert the record into.
        /// This property cannot be null or empty.
        /// </summary>
        public String TableName
        {
            get { return this.tableName; }
            set 
            {
                // Null and empty are both rejected; the constructors check first so their
                // exception names tableName instead.
                if (String.IsNullOrEmpty(value)) throw new ArgumentNullException("value");

                this.tableName = value;
            }
        }

        /// <summary>
        /// Adds the specified <see cref="SqlInsertField"/> instance with the specified field and value.
        /// </summary>
        /// <param name="field">The field to insert into the record.</param>
        /// <param name="valueMode">The enum listing what type of mode this is.</param>
        /// <param name="value">The value of the field to insert into the record.</param>
        /// <returns>The new SqlInsertField instance created.</returns>
        public SqlInsertField AddField(String field, ValueMode valueMode, Object value)
        {
            // The new field is returned so the caller can keep configuring it. Fields keeps
            // insertion order, which sets both the column order and the VALUES order.
            SqlInsertField instanceField = new SqlInsertField(field, valueMode, value);

            this.Fields.Add(instanceField);

            return instanceField;
        }
        
        /// <summary>
        /// Adds the specified <see cref="SqlInsertField"/> instance with the specified field and value.
        /// </summary>
        /// <param name="field">The field to insert into the record.</param>
        /// <param name="value">The value of the field to insert into the record (to be output as a byte array).</param>
        /// <returns>The new SqlInsertField instance created.</returns>
        public SqlInsertField AddField(String field, Byte[] value)
        {
            // The array takes the object constructor, so it is written in Raw mode as a hex literal.
            SqlInsertField instanceField = new SqlInsertField(field, value);

            this.Fields.Add(instanceField);

            return instanceField;
        }

        /// <summary>
        /// Adds the specified <see cref="SqlInsertField"/> instance with the specified field and value.
        /// </summary>
        /// <param name="field">The field to insert into the record.</param>
        /// <param name="value">The integer value of the field to insert into the record.</param>
        /// <returns>The new SqlInsertField instance created.</returns>
        public SqlInsertField AddField(String field, Int32 value)
        {
            // The boxing cast is needed: without it this call would resolve to this same Int32
            // overload and recurse until the stack overflows.
            return AddField(field, (Object) value);
        }

        /// <summary>
        /// Adds the specified <see cref="SqlInsertField"/> instance with the specified field and value.
        /// </summary>
        /// <param name="field">The field to insert into the record.</param>
        /// <param name="value">The value of the field to insert into the record.</param>
        /// <returns>The new SqlInsertField instance created.</returns>
        public SqlInsertField AddField(String field, Object value = null)
        {
            SqlInsertField instanceField = new SqlInsertField(field, value);

            this.Fields.Add(instanceField);

            return instanceField;
        }

        /// <summary>
        /// Adds the specified <see cref="SqlInsertField"/> instance with the specified field and value.
        /// </summary>
        /// <param name="field">The field to insert into the record.</param>
        /// <param name="value">The string value of the field to insert into the record.</param>
        /// <returns>The new SqlInsertField instance created.</returns>
        public SqlInsertField AddField(String field, String value)
        {
            SqlInsertField instanceField = new SqlInsertField(field, value);

            this.Fields.Add(instanceField);

            return instanceField;
        }

        /// <summary>
        /// Gets or sets the SELECT statement to use as the source.
        /// </summary>
        public SqlSelect TableSource { get; set; }

        /// <summary>
        /// Gets the list of fields in the INSERT statement.
        /// </summary>
        public List<SqlInsertField> Fields { get; }

        /// <summary>
        /// Gets the <see cref="SqlOutput"/> instance for the INSERT, specifically the OUTPUT table 
        /// "inserted" for updating the <see cref="SqlInsert"/>.
        /// </summary>
        public SqlOutput Output => output.Value;

        /// <summary>
        /// Returns the String representation of the complete SQL INSERT statement 
        /// created from this sql insert object.
        /// </summary>
        /// <returns>The String representation of the complete SQL INSERT statement 
        /// created from this sql insert object.</returns>
        public override string ToString()
        {
            // The header lambda and both branches below append to this one builder.
            StringBuilder sb = new StringBuilder();

            // compose the SQL body
            Action insert = () =>
                            {
                                // Kept as a callback because a source SELECT receives it along
                                // with the builder, rather than having the header written first
                                // here.
                                sb.Append("INSERT INTO ");
                                sb.Append(this.tableName);

                                // With no fields the column list and its parentheses are left out
                                // entirely.
                                if (this.Fields.Count > 0)
                                {
                                    sb.Append(" (");

                                    // Only each field's column name is written here; the same
                                    // Fields order is used for VALUES below, so the two lists line
                                    // up position by position.
                                    this.Fields.Join(",", sb, @field => @field.Field);

                                    sb.Append(")");
                                }

                                // T-SQL requires OUTPUT after the column list and before VALUES or
                                // the source SELECT, which is why it is written inside the header.
                                if (this.output.IsValueCreated)
                                    sb.Append(output.Value);
                            };

            // With a source SELECT no VALUES clause is written; the rows come from that SELECT.
            if (this.TableSource != null)
            {
                this.TableSource.ToString(sb, insert);
            }
            else
            {
                insert();

                sb.Append(" VALUES (");

                // Without a selector each field is written in its own rendered form, in the same
                // order as the column list.
                this.Fields.Join(",", sb);
                
                sb.Append(")");
            }

            // SCOPE_IDENTITY() returns a single value, the last identity generated in this scope,
            // so a multi-row insert from a source SELECT yields only the last one. The semicolon
            // lets both statements run as one command.
            if (this.AddSelectId)
            {
                // return the identities inserted.
                sb.Append(";SELECT SCOPE_IDENTITY()");
            }

            return sb.ToString();
        }
    }
}
