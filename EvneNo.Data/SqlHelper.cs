/*
 * Builds T-SQL text fragments from CLR values and runs administrative commands against SQL Server.
 * GetValueMode and GetValue turn values into literals. The name helpers and expression builders
 * such as GetEncryptField, GenerateFieldForEnumSort and GetExtendedObjectsCte embed those literals
 * in larger statements. ToTable packs lists into table-valued data through the nested DataRecords
 * classes or SqlDefinedDataTable. The database-level methods build their statements and send them
 * through an IDb, passing any database name spliced into raw text through EscapeLiteral for N'...'
 * literals and EscapeIdentifier for bracketed identifiers. CreateServer and CreateRestoreDatabase
 * use SMO instead, and the Restore is only configured and returned, not run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using EvneNo.Data.SqlBuilder;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Server;

namespace EvneNo.Data
{
    /// <summary>
    /// Holds no mutable state: the static fields are shared, reusable clauses and constants.
    /// HasError, IsSafeError, SetParameter and GetParameter are extension methods on SqlException
    /// and IDbCommand.
    /// </summary>
    public static class SqlHelper
    {
        public enum RecoveryModel
        {
            /// <summary>
            /// Numbering starts at 1 so Full=1, BulkLogged=2, Simple=3, the codes sys.databases
            /// reports in recovery_model; GetRecoveryModel casts that byte straight to this enum,
            /// so the order must not change.
            /// </summary>
            Full = 1, BulkLogged, Simple
        }

      #region Fields

      /// <summary>
      /// Selects the transaction token needed to open FILESTREAM data through the client API; it
      /// yields a value only inside an active transaction.
      /// </summary>
      public static readonly SqlSelectField FileStreamTransactionContext = new SqlSelectField("GET_FILESTREAM_TRANSACTION_CONTEXT()");
      /// <summary>
      /// SetNoCountOn stops the row-count messages after each statement, and SetNoCountOff restores
      /// them; both end with the statement separator so they can be prepended to other SQL.
      /// </summary>
      public static readonly ISqlClause SetNoCountOn = new SqlSimpleClause("SET NOCOUNT ON;");
      public static readonly ISqlClause SetNoCountOff = new SqlSimpleClause("SET NOCOUNT OFF;");
      /// <summary>
      /// Union and UnionAll carry no separator because they sit between two SELECT statements.
      /// </summary>
      public static readonly ISqlClause Union = new SqlSimpleClause("UNION");
      public static readonly ISqlClause UnionAll = new SqlSimpleClause("UNION ALL");

      /// <summary>
      /// With XACT_ABORT ON, a run-time error rolls back the whole open transaction instead of only
      /// the failing statement.
      /// </summary>
      [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Xact")]
      public static readonly ISqlClause SetXactAbortOn = new SqlSimpleClause("SET XACT_ABORT ON;");

      /// <summary>
      /// GetValue returns this for a null value; GenerateFieldForEnumSort uses it as the CASE
      /// fallback and GetEncryptField uses it when there is nothing to encrypt.
      /// </summary>
      public const string Null = "NULL";
      public const string SqlFuncGetDate = "GETDATE()";
      public const string SqlFuncGetUtcDate = "GETUTCDATE()";
      public const string StatementsSeparator = ";";

      /// <summary>
      /// GetValue picks between these two: the N prefix makes the literal NVARCHAR, so non-ASCII
      /// text survives, while the plain form yields VARCHAR.
      /// </summary>
      private const string QuotesStringFormat = @"'{0}'";
      private const string UnicodeStringFormat = @"N'{0}'";
      /// <summary>
      /// Used by GetConvertToNVarCharField, and through it by GetDecryptField to turn decrypted
      /// VARBINARY back into text.
      /// </summary>
      public const string ConvertNVarCharFormat = @"CONVERT(NVARCHAR(MAX), {0})";
      public const string LenFormat = @"LEN({0})";

      #endregion

      #region Custom Types

      /// <summary>
      /// One-column table-valued data: CreateMetaData declares a column named Id typed from TId by
      /// SqlTypeDefinition, and GetRecordValues yields each list element as that column's value.
      /// </summary>
      private sealed class DataRecords<TId> : SqlDataTable<TId>
      {
         public DataRecords(IList<TId> values)
            : base(values)
         {
         }
         protected override IEnumerable<SqlMetaData> CreateMetaData()
         {
            yield return SqlTypeDefinition.CreateMetaData<TId>("Id");
         }
         protected override IEnumerable<object> GetRecordValues(TId value)
         {
            yield return value;
         }
      }

      /// <summary>
      /// Two-column table-valued data (Id, Value) built from pairs; GetRecordValues must yield
      /// First then Second in the same order as the metadata columns, or values would land in the
      /// wrong column.
      /// </summary>
      private sealed class DataRecords<TId, TValue> : SqlDataTable<Pair<TId, TValue>>
      {
         public DataRecords(IList<Pair<TId, TValue>> values)
            : base(values)
         { 
         }

         protected override IEnumerable<SqlMetaData> CreateMetaData()
         {
            yield return SqlTypeDefinition.CreateMetaData<TId>("Id");
            yield return SqlTypeDefinition.CreateMetaData<TValue>("Value");
         }

         protected override IEnumerable<object> GetRecordValues(Pair<TId, TValue> value)
         {
            yield return value.First;
            yield return value.Second;
         }
      }

      #endregion

      #region SQL Functions

      /// <summary>
      /// Falls back to DbSettingsProvider.DefaultBatchSize when TryResolve finds no provider
      /// (returns null).
      /// </summary>
      public static uint GetBatchSize()
      {
         var settingsProvider = DbSettingsProvider.TryResolve();
         return (settingsProvider == null) ? DbSettingsProvider.DefaultBatchSize : settingsProvider.BatchSize;
      }

      /// <summary>
      /// Wraps the name in square brackets, e.g. "Orders" becomes "[Orders]".
      /// </summary>
      public static string GetSafeName(string name)
      {
         return String.Format("[{0}]", name);
      }

      /// <summary>
      /// Checks fieldName before dereferencing it, then delegates with its FieldName text.
      /// </summary>
      public static string GetFieldName(string tableName, SqlFieldName fieldName)
      {
         if (fieldName == null)
            throw new ArgumentNullException("fieldName");
         return GetFieldName(tableName, fieldName.FieldName);
      }

      /// <summary>
      /// Brackets both parts, e.g. ("Orders", "Id") gives "[Orders].[Id]".
      /// </summary>
      public static string GetFieldName(string tableName, string fieldName)
      {
         return GetUnsafeFieldName(GetSafeName(tableName), GetSafeName(fieldName));
      }

      /// <summary>
      /// Joins the two parts with a dot and adds no brackets, for parts that are already bracketed
      /// or are aliases.
      /// </summary>
      public static string GetUnsafeFieldName(string tableName, string fieldName)
      {
         return String.Format("{0}.{1}", tableName, fieldName);
      }

      /// <summary>
      /// Strings and Guids map to UnicodeString, DateTime maps to String, and everything else,
      /// including null, numbers, bool and byte[], maps to Raw.
      /// </summary>
      public static ValueMode GetValueMode(object value)
      {
         if (value == null)
            return ValueMode.Raw;

         var type = value.GetType();
         type = Nullable.GetUnderlyingType(value.GetType()) ?? type;

         if ((type == typeof(string)) || (type == typeof(Guid)))
            return ValueMode.UnicodeString;

         if (type == typeof(DateTime))
            return ValueMode.String;

         return ValueMode.Raw;
      }

      /// <summary>
      /// A string is always written as an N'...' literal; a null string still comes out as NULL.
      /// </summary>
      public static string GetValue(string value)
      {
         return GetValue(value, ValueMode.UnicodeString);
      }

      public static string GetValue(object value)
      {
         return GetValue(value, GetValueMode(value));
      }

      /// <summary>
      /// Produces the SQL text for one value. Null gives NULL whatever the mode. In Raw mode bytes,
      /// bools and Guids get special forms and other values are written with invariant culture. In
      /// the quoted modes the text is escaped with StringProcessors.EscapeForSql and wrapped as
      /// N'...' or '...'.
      /// </summary>
      public static string GetValue(object value, ValueMode mode)
      {
         if (value == null)
            return Null;

         if (mode == ValueMode.Raw)
         {
            var bytes = value as byte[];
            if (bytes != null)
            {
               // Hex literal with two upper-case digits per byte, e.g. { 0x0A, 0xFF } gives
               // 0x0AFF; an empty array gives just 0x.
               var data = new StringBuilder();
               data.Append("0x");
               foreach (var byteData in bytes)
                  data.AppendFormat("{0:X2}", byteData);
               return data.ToString();
            }

            // SQL has no boolean literal, so true becomes 1 and false 0 for BIT columns.
            if (value is bool)
            {
               int v = ((bool)value) ? 1 : 0;
               return v.ToString();
            }

            // A Guid is still quoted in Raw mode, since bare GUID text is not a valid SQL literal.
            if (value is Guid)
               return String.Format(UnicodeStringFormat, value.ToString());

            // Invariant culture keeps the decimal point a dot, e.g. 1.5 stays "1.5" even where the
            // current culture would write "1,5".
            return Convert.ToString(value, CultureInfo.InvariantCulture);
         }

         // Formatting the date first yields the yyyyMMdd HH:mm:ss.fff form rather than the
         // invariant culture's month/day/year text, so milliseconds are kept and the server reads
         // the day and month the same way under any language setting.
         if (value is DateTime)
            value = GetDateFullString((DateTime)value);

         string format = ((mode == ValueMode.UnicodeString) ? UnicodeStringFormat : QuotesStringFormat);
         return String.Format(format, StringProcessors.EscapeForSql(Convert.ToString(value, CultureInfo.InvariantCulture)));
      }

      public static string GetDateString(DateTime date)
      {
         // The unseparated yyyyMMdd form is read the same by SQL Server whatever DATEFORMAT or
         // language the session uses.
         return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Returns a date-time format containing the milliseconds.
      /// </summary>
      public static string GetDateFullString(DateTime date)
      {
         return date.ToString("yyyyMMdd HH:mm:ss.fff", CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Returns null for a null source, and also for an empty one unless ignoreEmpty is true, in
      /// which case an empty table is returned. The source is copied to a list once so it is
      /// enumerated a single time.
      /// </summary>
      public static ISqlDataTable ToTable<TId>(IEnumerable<TId> values, bool ignoreEmpty = false)
      {
         if (values == null)
            return null;

         var rows = values.ToList();
         if (!ignoreEmpty && (rows.Count <= 0))
            return null;

         return new DataRecords<TId>(rows);
      }

      /// <summary>
      /// Builds rows for a user-defined table type. Without a converter, each column in
      /// type.Columns is filled from the public property of the same name on T, and values bound
      /// for integer columns are converted to the matching CLR integer type. The null and empty
      /// rules match the other ToTable overloads.
      /// </summary>
      public static SqlDefinedDataTable ToTable<T>(IEnumerable<T> values, DbTableType type, Func<T, Dictionary<SqlMetaData, object>> converter = null, bool ignoreEmpty = false)
      {
         if (values == null)
            return null;

         var items = values.ToList();
         if (!ignoreEmpty && (items.Count == 0))
            return null;

         // This check comes after the empty-input check, so a null type with empty input and
         // ignoreEmpty false returns null instead of throwing.
         if (type == null)
            throw new ArgumentNullException("type");

         var rows = new List<Dictionary<SqlMetaData, object>>();
         if (converter != null)
         {
            // The converter must return one dictionary per item, keyed by the same SqlMetaData
            // objects the table type declares.
            rows.AddRange(items.Select(converter));
         }
         else
         {
            var typeInfo = typeof(T);
            foreach (var item in items)
            {
               var row = new Dictionary<SqlMetaData, object>();

               var columns = new List<Pair<SqlMetaData, PropertyInfo>>();
               // The property lookup is case-sensitive, and a column with no matching property
               // aborts the whole conversion with ApplicationException.
               foreach (SqlMetaData metaData in type.Columns)
               {
                  // get property info
                  var member = typeInfo.GetProperty(metaData.Name);
                  if (member == null)
                     throw new ApplicationException(String.Format("The property {0} is missing.", metaData.Name));
                  columns.Add(new Pair<SqlMetaData, PropertyInfo>(metaData, member));
               }

               foreach (var pair in columns)
               {
                  var metaData = pair.First;
                  var value = pair.Second.GetValue(item, null);
                  if (value == null)
                  {
                     // A null property value is stored as null rather than converted.
                     row[metaData] = null;
                  }
                  else
                  {
                     Type castTo;
                     // Convert.ChangeType narrows or widens to the column's exact CLR type, e.g.
                     // an int 5 bound for a BigInt column becomes long 5, and an enum value for an
                     // Int column becomes its int. A value that does not fit, such as 300 for a
                     // TinyInt column, throws OverflowException. Other SQL types pass through
                     // unchanged.
                     switch (metaData.SqlDbType)
                     {
                        case SqlDbType.BigInt:
                           castTo = typeof(long);
                           break;
                        case SqlDbType.Int:
                           castTo = typeof(int);
                           break;
                        case SqlDbType.SmallInt:
                           castTo = typeof(short);
                           break;
                        case SqlDbType.TinyInt:
                           castTo = typeof(byte);
                           break;
                        default:
                           castTo = null;
                           break;
                     }
                     row[metaData] = ((castTo != null) ? Convert.ChangeType(value, castTo) : value);
                  }
               }
               rows.Add(row);
            }
         }

         return new SqlDefinedDataTable(rows, type);
      }

      /// <summary>
      /// Same null and empty rules as the single-column overload, producing Id and Value columns
      /// from each pair.
      /// </summary>
      public static ISqlDataTable ToTable<TId, TValue>(IEnumerable<Pair<TId, TValue>> values, bool ignoreEmpty = false)
      {
         if (values == null)
            return null;

         var rows = values.ToList();
         if (!ignoreEmpty && (rows.Count <= 0))
            return null;

         return new DataRecords<TId, TValue>(rows);
      }

      public static ISqlClause SetDeadlockPriority(int priority)
      {
         // The number is written as is, e.g. 5 gives "SET DEADLOCK_PRIORITY 5"; SQL Server accepts
         // integers from -10 to 10 here. Unlike the static SET clauses, this text ends with no
         // separator.
         return new SqlSimpleClause(String.Format("SET DEADLOCK_PRIORITY {0}", priority));
      }

      public static string GenerateFieldForEnumSort<T>(string field)
         where T : struct
      {
         // Resolves T at compile time and delegates to the Type overload.
         return GenerateFieldForEnumSort(typeof(T), field);
      }

      /// <summary>
      /// Generates a fieldname for sorting an enum.
      /// </summary>
      public static string GenerateFieldForEnumSort(Type type, string field)
      {
         if (type == null)
            throw new ArgumentNullException("type");

         // The CASE falls back to NULL, so stored numbers that match no enum member sort together
         // as NULL.
         var caseConditions = new SqlCaseSelectField(null, true)
         {
            ElseValue = Null
         };

         // Members are ordered by name with the current culture, ignoring case, and each member's
         // position becomes its sort key. For an enum { Red = 1, Blue = 2, Green = 3 } the
         // conditions amount to 2 then 0, 3 then 1, 1 then 2, so ORDER BY on the expression sorts
         // alphabetically by name rather than by number.
         var names = EnumUtility.GetValuesAsList(type).OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
         // For a [Flags] enum each member is tested through SqlCondition.GetBinaryAnd(field,
         // value) compared with value, and a zero member is tested with field = 0. CASE takes the
         // first matching WHEN, so a combined value sorts by the alphabetically first flag it
         // contains.
         if (TypeHelper.GetCustomAttribute<FlagsAttribute>(type, true) != null)
         {
            for (int n = 0; n < names.Count; n++)
            {
               int value = names[n].Value;
               caseConditions.AddWhen(value == 0 ? field : SqlCondition.GetBinaryAnd(field, value), SqlComparisonOperator.Equals, ValueMode.Raw, value, n.ToString());
            }
         }
         else
         {
            for (int n = 0; n < names.Count; n++)
               caseConditions.AddWhen(field, SqlComparisonOperator.Equals, ValueMode.Raw, names[n].Value, n.ToString());
         }
         return caseConditions.ToString();
      }

      public static bool HasError(this SqlException ex, SqlErrorCode code)
      {
         if (ex == null)
            throw new ArgumentNullException("ex");
         // True when any error in the collection carries the given number, not only the first one.
         return ex.Errors.Cast<SqlError>().Any(error =>(error.Number == (int)code));
      }

      /// <summary>
      /// Reports true when any SQL error number is one of the SqlErrorCode values. Failing that, it
      /// reports true when the inner exception is a Win32Exception and every error number equals
      /// its native code, as happens when the connection itself fails.
      /// </summary>
      public static bool IsSafeError(this SqlException ex)
      {
         if (ex == null)
            throw new ArgumentNullException("ex");

         // check SQL Server errors
         var allowedCodes = EnumUtility.GetValues<SqlErrorCode>().Cast<int>().ToList();
         if (ex.Errors.Cast<SqlError>().Any(e => allowedCodes.Contains(e.Number)))
            return true;

         // check inner error (for instance a Windows error when SQL Server connection fails)
         var innerError = ex.InnerException as System.ComponentModel.Win32Exception;
         // All returns true for an empty error collection, so an empty collection with a
         // Win32Exception inner exception also reports true.
         return ((innerError != null) && ex.Errors.Cast<SqlError>().All(e => e.Number == innerError.NativeErrorCode));
      }

      public static string GetCurrentTimeFunction(bool local)
      {
         // GETDATE returns the server's local time and GETUTCDATE its UTC time.
         return local ? SqlHelper.SqlFuncGetDate : SqlHelper.SqlFuncGetUtcDate;
      }

      /// <summary>
      /// Without a password, DbHelper.DatabasePassword is used. The value goes through GetValue, so
      /// a string is encrypted as an N'...' literal, i.e. as NVARCHAR bytes. A null value yields
      /// CONVERT(VARBINARY(MAX), NULL). Example: ("abc", "p") gives CONVERT(VARBINARY(MAX),
      /// EncryptByPassPhrase('p', N'abc')) when escaping leaves those strings unchanged.
      /// </summary>
      public static string GetEncryptField(object value, string password = null)
      {
         string safePassword = StringProcessors.EscapeForSql((password ?? DbHelper.DatabasePassword));
         string byPassPhrase = (value != null) ? String.Format("EncryptByPassPhrase('{0}', {1})", safePassword, GetValue(value)) : Null;
         return String.Format("CONVERT(VARBINARY(MAX), {0})", byPassPhrase);
      }

      /// <summary>
      /// The alias is appended unchanged after AS, e.g. ("x", "y") gives CONVERT(NVARCHAR(MAX), x)
      /// AS y.
      /// </summary>
      public static string GetConvertToNVarCharField(string field, string alias = null)
      {
         string varCharField = String.Format(ConvertNVarCharFormat, field);
         if (!StringUtility.IsNullOrEmpty(alias))
            varCharField += (" AS " + alias);
         return varCharField;
      } 

      /// <summary>
      /// Must use the same password as GetEncryptField, with the same DbHelper.DatabasePassword
      /// fallback. DecryptByPassPhrase returns VARBINARY, and the default conversion to
      /// NVARCHAR(MAX) matches the N'...' literals GetEncryptField encrypts; no alias is added.
      /// </summary>
      public static string GetDecryptField(string field, string password = null, bool convertToString = true)
      {
         string safePassword = StringProcessors.EscapeForSql((password ?? DbHelper.DatabasePassword));
         string decryptField = String.Format("DecryptByPassPhrase('{0}', {1})", safePassword, field);
         return (convertToString) ? GetConvertToNVarCharField(decryptField) : decryptField;
      }

      public static string GetLocalDateOffset(string field)
      {
         // Uses the client machine's offset at the current moment, so one offset applies to every
         // row, whatever daylight-saving period the stored values fall in. For example, an offset
         // of +5:30 gives DATEADD(MI, 330, field).
         double offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes;
         return String.Format("DATEADD(MI, {0}, {1})", offset, field);
      }

      /// <summary>
      /// Sets an already-added parameter by position; an out-of-range index fails in the parameter
      /// collection.
      /// </summary>
      public static void SetParameter(this IDbCommand command, int index, object value)
      {
         if (command == null)
            throw new ArgumentNullException("command");

         ((IDbDataParameter)command.Parameters[index]).Value = value;
      }

      public static T GetParameter<T>(this IDbCommand command, int index)
      {
         if (command == null)
            throw new ArgumentNullException("command");

         // The direct cast means a DBNull value, or a value of another type, throws
         // InvalidCastException unless T fits it.
         return (T)((IDbDataParameter)command.Parameters[index]).Value;
      }

      /// <summary>
      /// Doubles each closing bracket so the name can sit inside [...], e.g. "a]b" becomes "a]]b";
      /// null becomes empty.
      /// </summary>
      private static string EscapeIdentifier(string name)
      {
         return (name ?? String.Empty).Replace("]", "]]");
      }

      /// <summary>
      /// Null becomes empty before StringProcessors.EscapeForSql, for names placed inside quoted
      /// literals.
      /// </summary>
      private static string EscapeLiteral(string value)
      {
         return StringProcessors.EscapeForSql(value ?? String.Empty);
      }

      /// <summary>
      /// Rebuilds the database's Service Broker from master when the database exists. It disables
      /// the broker, rolling back other sessions; tries NEW_BROKER, which assigns a new broker
      /// identity and removes existing conversations, ignoring failure; and re-enables it. It then
      /// drops the services and queues whose names begin with SqlQueryNotification.
      /// </summary>
      public static void ResetServiceBroker(IDb db, string databaseName)
      {
         if (db == null)
            throw new ArgumentNullException("db");

         string literalName = EscapeLiteral(databaseName);
         string safeName = EscapeIdentifier(databaseName);
         // Each drop runs in its own TRY, so one failing queue does not stop the others, and the
         // outer empty CATCH swallows any server error, so the caller sees no exception for these
         // steps. The loop walks @Names by increasing Id: @Id is reset to NULL before the SELECT
         // because an assignment SELECT that finds no row leaves the variable untouched, and only
         // the reset lets BREAK fire after the last row.
         string query = String.Concat("USE [master]\r\n",
            "IF (DB_ID(N'", literalName, "') IS NOT NULL)\r\n",
            "\tBEGIN \r\n",
            "\t\tBEGIN TRY\r\n",
            "\t\t\tALTER DATABASE [", safeName, "] SET DISABLE_BROKER WITH ROLLBACK IMMEDIATE;\r\n",
            "\r\n",
            "\t\t\tBEGIN TRY\r\n",
            "\t\t\t\tALTER DATABASE [", safeName, "] SET NEW_BROKER WITH ROLLBACK IMMEDIATE;\r\n",
            "\t\t\tEND TRY\r\n",
            "\t\t\tBEGIN CATCH\r\n",
            "\t\t\t\r\n",
            "\t\t\tEND CATCH\r\n",
            "\t\t\t\r\n",
            "\t\t\tALTER DATABASE [", safeName, "] SET ENABLE_BROKER WITH ROLLBACK IMMEDIATE;\r\n",
            "\r\n",
            "\t\t\t-- drop the queues and services\r\n",
            "\t\t\tUSE [", safeName, "]\r\n",
            "\r\n",
            "\t\t\tDECLARE @Names TABLE\r\n",
            "\t\t\t(\r\n",
            "\t\t\t\tId INT IDENTITY PRIMARY KEY,\r\n",
            "\t\t\t\tName sysname\r\n",
            "\t\t\t)\r\n",
            "\r\n",
            "\t\t\tINSERT INTO @Names(Name)\r\n",
            "\t\t\t\tSELECT name FROM sys.service_queues WHERE name LIKE 'SqlQueryNotification%'\r\n",
            "\r\n",
            "\t\t\tDECLARE @Id INT = 0, @Name sysname\r\n",
            "\r\n",
            "\t\t\tWHILE (1=1)\r\n",
            "\t\t\tBEGIN\r\n",
            "\t\t\t\tDECLARE @Temp INT = @Id\t\r\n",
            "\t\t\t\tSET @Id = NULL\r\n",
            "\t\t\t\tSELECT TOP (1) @Id = Id, @Name = Name FROM @Names WHERE Id > @Temp ORDER BY Id\r\n",
            "\t\t\t\tIF (@Id IS NULL)\r\n",
            "\t\t\t\t\tBREAK\r\n",
            "\t\t\t\tBEGIN TRY\t\t\t\r\n",
            "\t\t\t\t\tEXEC('DROP SERVICE ['+@Name+'];DROP QUEUE ['+@Name+'];');\t\t\t\t\r\n",
            "\t\t\t\tEND TRY\r\n",
            "\t\t\t\tBEGIN CATCH\r\n    ",
            "\r\n",
            "\t\t\t\tEND CATCH\r\n",
            "\t\t\tEND\r\n",
            "\r\n",
            "\t\tEND TRY\r\n",
            "\t\tBEGIN CATCH\r\n",
            "\t\t\t\r\n",
            "\t\tEND CATCH\t\t\r\n",
            "END");

         // The whole script is sent as one batch so USE, the declarations and the loop share one
         // scope.
         db.ExecuteNonQuery(new SqlSimpleClause(query));
      }

      /// <summary>
      /// Disables the broker and stops if that fails, then tries to enable it and stops on success.
      /// Only when enabling fails does it fall through to disable, NEW_BROKER and enable again;
      /// errors in the last two attempts are swallowed on the server.
      /// </summary>
      public static void RestartServiceBroker(IDb db, string databaseName)
      {
         if (db == null)
            throw new ArgumentNullException("db");

         string literalName = EscapeLiteral(databaseName);
         string safeName = EscapeIdentifier(databaseName);
         string query = String.Concat("USE [master]\r\n",
            "IF (DB_ID(N'", literalName, "') IS NOT NULL)\r\n",
            "\tBEGIN \r\n",
            "\t\tBEGIN TRY\r\n",
            "\t\t\tALTER DATABASE [", safeName, "] SET DISABLE_BROKER WITH ROLLBACK IMMEDIATE;\r\n",
            "\t\tEND TRY\r\n",
            "\t\tBEGIN CATCH\r\n",
            "\t\t\tRETURN -- return if error\r\n",
            "\t\tEND CATCH\r\n",
            "\r\n",
            "\t\tBEGIN TRY\r\n",
            "\t\t\tALTER DATABASE [", safeName, "] SET ENABLE_BROKER WITH ROLLBACK IMMEDIATE;\r\n",
            "\t\t\tRETURN -- return if success\r\n",
            "\t\tEND TRY\r\n",
            "\t\tBEGIN CATCH\r\n",
            "\t\t\r\n",
            "\t\tEND CATCH\r\n",
            "\r\n",
            "\t\tBEGIN TRY\r\n",
            "\t\t\tALTER DATABASE [", safeName, "] SET DISABLE_BROKER WITH ROLLBACK IMMEDIATE;\r\n",
            "\t\t\t-- try to create when the Service Broker in database cannot be enabled because there is already an enabled Service Broker with the same ID.\r\n",
            "\t\t\tALTER DATABASE [", safeName, "] SET NEW_BROKER WITH ROLLBACK IMMEDIATE\t\t\t\t\t\r\n",
            "\t\t\tALTER DATABASE [", safeName, "] SET ENABLE_BROKER WITH ROLLBACK IMMEDIATE;\r\n",
            "\t\tEND TRY\r\n",
            "\t\tBEGIN CATCH\r\n",
            "\t\t\r\n",
            "\t\tEND CATCH\r\n",
            "END");

         db.ExecuteNonQuery(new SqlSimpleClause(query));
      }

      public static bool IsServiceBrokerEnabled(IDb db, string databaseName)
      {
         if (db == null)
            throw new ArgumentNullException("db");

         var select = new SqlSelect("sys.databases");
         select.AddField("is_broker_enabled");
         select.Where.Add("name", SqlComparisonOperator.Equals, databaseName);

         // A database that does not exist yields no row; the null result then compares unequal to
         // 1 and the method returns false.
         return (db.ExecuteNIntScalar(select) == 1);
      }

      /// <summary>
      /// Uses OBJECT_ID, optionally narrowed by the type code from DbObjectTypeCodes, and resolves
      /// the name in the connection's current database. A null scalar counts as 0, so the method
      /// returns true only for an existing object.
      /// </summary>
      public static bool ObjectExists(IDb db, string name, DbObjectType? type = null)
      {
         if (db == null)
            throw new ArgumentNullException("db");
         if (String.IsNullOrEmpty(name))
            throw new ArgumentException("name cannot be null or empty.", "name");

         var query = new StringBuilder("SELECT CASE WHEN OBJECT_ID('");
         query.Append(EscapeLiteral(name));
         query.Append("'");

         if (type.HasValue)
         {
            query.Append(",'");
            query.Append(DbObjectTypeCodes.ObjectTypeToTypeCode(type.Value));
            query.Append("'");
         }

         query.Append(") IS NOT NULL THEN 1 ELSE 0 END");

         int result = db.ExecuteNIntScalar(new SqlSimpleClause(query.ToString())) ?? 0;

         return (result == 1);
      }

      public static Pair<RecoveryModel, string> GetRecoveryModel(IDb db, string databaseName)
      {
         if (db == null)
            throw new ArgumentNullException("db");

         // Returns null when no database has that name; otherwise the first byte column is cast to
         // RecoveryModel and the second holds the server's description text.
         var select = new SqlSelect("sys.databases") { Top = 1 };
         select.AddField("recovery_model");
         select.AddField("recovery_model_desc");
         select.Where.Add("name", SqlComparisonOperator.Equals, databaseName);

         using (var reader = db.CreateReader(select, CommandBehavior.SingleRow))
         {
            return (reader.Read()) ? new Pair<RecoveryModel, string>((RecoveryModel)reader.GetByte(0), reader.GetString(1)) : null;
         }
      }

      public static void SetRecoveryModel(IDb db, string databaseName, RecoveryModel model)
      {
         if (db == null)
            throw new ArgumentNullException("db");

         string modelStr;
         // An undefined enum value throws before any SQL is sent.
         switch (model)
         {
            case RecoveryModel.Full: modelStr = "FULL"; break;
            case RecoveryModel.Simple: modelStr = "SIMPLE"; break;
            case RecoveryModel.BulkLogged: modelStr = "BULK_LOGGED"; break;
            default: throw new ArgumentOutOfRangeException("model");
         }

         var alter = new SqlSimpleClause(String.Format("ALTER DATABASE [{0}] SET RECOVERY {1}", EscapeIdentifier(databaseName), modelStr));
         db.ExecuteNonQuery(alter);
      }

      /// <summary>
      /// Returns a CTE named ExtendedObjects that selects major_id as Id from
      /// sys.extended_properties, and supplies through condition a NOT EXISTS test against it for
      /// conditionField. The caller must emit the CTE ahead of the query that uses the condition,
      /// and conditionField is inserted raw, e.g. a column reference such as o.object_id.
      /// </summary>
      public static SqlSelect GetExtendedObjectsCte(string conditionField, out SqlCondition condition)
      {
         var select = new SqlSelect("sys.extended_properties")
         {
            Cte = new CteInfo("ExtendedObjects", true)
         };
         select.AddField("major_id", "Id");
         // With OR, a row qualifies when it is an object-or-column property or is named
         // microsoft_database_tools_support.
         select.Where.Aggregate = SqlLogicalOperator.Or;
         select.Where.Add("class_desc", SqlComparisonOperator.Equals, "OBJECT_OR_COLUMN");
         select.Where.Add("name", SqlComparisonOperator.Equals, "microsoft_database_tools_support");

         var subSelect = new SqlSelect(select.Cte.Alias);
         subSelect.AddField("*");
         // The compared column is built from the CTE alias and the Id alias of its first field.
         subSelect.Where.Add(GetFieldName(select.Cte.Alias, select.Fields[0].Alias), SqlComparisonOperator.Equals, ValueMode.Raw, conditionField);

         condition = new SqlCondition(subSelect.ToString(), SqlComparisonOperator.NotExists);
         return select;
      }

      /// <summary>
      /// Compares the server's machine name with the local one, trimmed and case-insensitive: false
      /// means the same machine and true means a different one. Null means either name could not be
      /// read.
      /// </summary>
      public static bool? IsSqlServerRemote(IDb db)
      {
         // check MachineName
         if (db == null)
            throw new ArgumentNullException("db");

         var command = new SqlSimpleClause("SELECT SERVERPROPERTY('MachineName')");
         string serverMachineName = db.ExecuteNStringScalar(command);
         if (StringUtility.IsNullOrEmpty(serverMachineName))
            return null;

         string localMachineName = Environment.MachineName;
         if (StringUtility.IsNullOrEmpty(localMachineName))
            return null;

         return !StringUtility.EqualsIgnoreCase(serverMachineName.Trim(), localMachineName.Trim());
      }

      /// <summary>
      /// Reads only the column metadata of SELECT * from the table, with no rows returned, in the
      /// table's column order.
      /// </summary>
      public static List<Pair<string, Type>> GetSchema(IBaseDb db, string tableName)
      {
         if (db == null)
            throw new ArgumentNullException("db");

         var columns = new List<Pair<string, Type>>();

         var select = new SqlSelect(tableName);
         select.Fields.Add("*");

         using (var reader = db.CreateReader(select, CommandBehavior.SchemaOnly))
         using (var infoTable = reader.Reader.GetSchemaTable())
         {
            foreach (DataRow row in infoTable.Rows)
            {
               var type = (Type)row["DataType"];
               // Value-type columns that allow NULL become Nullable types, e.g. an int NULL column
               // maps to int? while nvarchar stays string.
               if (type.IsValueType && (bool)row["AllowDbNull"])
                  type = typeof(Nullable<>).MakeGenericType(type);
               columns.Add(new Pair<string, Type>((string)row["ColumnName"], type));
            }
         }
         return columns;
      }

      /// <summary>
      /// Only DataSource is taken from the connection string; the catalog and other settings are
      /// not carried over. Without integrated security, the SQL login and password are copied;
      /// otherwise the connection keeps its default Windows authentication.
      /// </summary>
      public static Microsoft.SqlServer.Management.Smo.Server CreateServer(string connectionString)
      {
         if (String.IsNullOrEmpty(connectionString))
            throw new ArgumentException("connectionString cannot be null or empty.", "connectionString");

         var connectionInfo = new SqlConnectionStringBuilder(connectionString);
         var dbConnection = new ServerConnection(connectionInfo.DataSource);
         if (!connectionInfo.IntegratedSecurity)
         {
            dbConnection.LoginSecure = false;
            dbConnection.Login = connectionInfo.UserID;
            dbConnection.Password = connectionInfo.Password;
         }

         return new Microsoft.SqlServer.Management.Smo.Server(dbConnection);
      }

      /// <summary>
      /// Configures a full restore that replaces databaseName. It picks the most recent undamaged
      /// backup set in the file and relocates every data, log, filestream and other file under the
      /// target paths, renaming them after the new database. Reading headers and file lists queries
      /// the server, but the restore itself is left for the caller to run.
      /// </summary>
      public static Restore CreateRestoreDatabase(Microsoft.SqlServer.Management.Smo.Server server, string backupPath, string databaseName, string dbDataPath = null, string dbLogPath = null)
      {
         if (server == null)
            throw new ArgumentNullException("server");

         if (String.IsNullOrEmpty(backupPath))
            throw new ArgumentException("backupPath cannot be null or empty.", "backupPath");
         if (String.IsNullOrEmpty(databaseName))
            throw new ArgumentException("databaseName cannot be null or empty.", "databaseName");

         var restore = new Restore
         {
            Action = RestoreActionType.Database,
            Database = databaseName,
            KeepReplication = false,
            ReplaceDatabase = true
         };
         restore.Devices.Add(new BackupDeviceItem(backupPath, DeviceType.File));

         // find position from the last valid backup
         var headers = restore.ReadBackupHeader(server);
         int? position = null;
         DateTime? finishDate = null;
         // Damaged sets are skipped, rows without a DateTime finish date are ignored, and only a
         // strictly later date replaces the current choice, so ties keep the earlier row. If
         // nothing qualifies, FileNumber keeps its default.
         foreach (DataRow row in headers.Rows)
         {
            object value = row["IsDamaged"];
            if ((value is bool) && ((bool)value))
               continue;

            value = row["BackupFinishDate"];
            if (value is DateTime)
            {
               if (finishDate.HasValue && (finishDate >= (DateTime)value))
                  continue;

               finishDate = (DateTime?)value;
               // Position is unboxed as short because the header column holds a smallint; unboxing
               // to int directly would throw.
               position = (short)row["Position"];
            }
         }

         if (position.HasValue)
            restore.FileNumber = position.Value;

         var files = restore.ReadFileList(server);

         // find proper path for relocated files
         string primaryDataPath = null;
         // Data files go to the first non-empty path among the argument, the server's default data
         // folder and the master database folder.
         foreach (string path in new[] { dbDataPath, server.DefaultFile, server.MasterDBPath })
         {
            if (!StringUtility.IsNullOrEmpty(path))
            {
               primaryDataPath = path;
               break;
            }
         }
         if (StringUtility.IsNullOrEmpty(primaryDataPath))
            throw new ApplicationException("The data path could not be determined.");

         foreach (DataRow row in files.Rows)
         {
            string logicalName = row["LogicalName"] as string;
            if (StringUtility.IsNullOrEmpty(logicalName))
               continue;

            string physicalName = row["PhysicalName"] as string;
            if (StringUtility.IsNullOrEmpty(physicalName))
               continue;

            string type = row["Type"] as string;
            if (StringUtility.IsNullOrEmpty(type))
               continue;

            // Upper-casing lets lower-case type codes hit the same cases.
            type = type.ToUpper();

            string filePath;
            switch (type)
            {
               case "D":            // primary data file
                  // Every primary-data row targets databaseName.mdf, e.g. database "Sales" gives
                  // Sales.mdf in the data path.
                  filePath = Path.Combine(primaryDataPath, (databaseName + ".mdf"));
                  break;

               case "L":            // log file
                  string primaryLogPath = null;
                  // The data path ends this list and is already known to be non-empty, so a log
                  // path is always found here.
                  foreach (string path in new[] { dbLogPath, server.DefaultLog, server.MasterDBLogPath, primaryDataPath })
                  {
                     if (!StringUtility.IsNullOrEmpty(path))
                     {
                        primaryLogPath = path;
                        break;
                     }
                  }
                  if (primaryLogPath == null)
                     throw new ApplicationException("The log path could not be determined.");

                  filePath = Path.Combine(primaryLogPath, databaseName + "_log.ldf");
                  break;

               case "S":            // filestream
                  filePath = Path.GetFileName(physicalName);
                  // The original name is renamed only when the text after its first underscore
                  // starts with FileStreamGroup_, e.g. "Old_FileStreamGroup_1" restored as "New"
                  // becomes "New_FileStreamGroup_1"; any other name is kept.
                  int pos = filePath.IndexOf('_');
                  if (pos != -1)
                  {
                     string suffix = filePath.Substring(pos + 1);
                     if (suffix.StartsWith("FileStreamGroup_", StringComparison.CurrentCultureIgnoreCase))
                        filePath = databaseName + "_" + suffix;
                  }
                  filePath = Path.Combine(primaryDataPath, filePath);
                  break;

               default:             // fulltext
                  filePath = Path.Combine(primaryDataPath, Path.GetFileName(physicalName));
                  break;
            }

            restore.RelocateFiles.Add(new RelocateFile(logicalName, filePath));
         }
         return restore;
      }

      /// <summary>
      /// Disconnects every session on the database, by default the catalog of db's own connection
      /// string. USE master moves this session out first. SINGLE_USER WITH ROLLBACK IMMEDIATE kills
      /// the other sessions and rolls back their work, then MULTI_USER reopens access.
      /// </summary>
      public static void CloseAllConnections(IDb db, string databaseName = null)
      {
         if (db == null)
            throw new ArgumentNullException("db");

         string safeDatabaseName = databaseName ?? new SqlConnectionStringBuilder(db.Db.ConnectionString).InitialCatalog;
         string query = String.Concat("\r\nUSE master\r\nIF (DB_ID(N'", EscapeLiteral(safeDatabaseName), "') IS NOT NULL)\r\nBEGIN\r\n",
            "\tALTER DATABASE [", EscapeIdentifier(safeDatabaseName), "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE \r\n",
            "\tALTER DATABASE [", EscapeIdentifier(safeDatabaseName), "] SET MULTI_USER\r\n",
            "END");

         db.ExecuteNonQuery(new SqlSimpleClause(query));

         // Closing this connection and clearing all pools keeps pooled connections the server just
         // dropped from being handed out again.
         db.Connection.Close();
         SqlConnection.ClearAllPools();
      }

      /// <summary>
      /// Creates and disposes its own IDb, then clears the pools once more after disposal.
      /// </summary>
      public static void CloseAllConnections(string databaseName = null)
      {
         using (var db = DbHelper.Create())
         {
            CloseAllConnections(db, databaseName);
         }
         SqlConnection.ClearAllPools();
      }

      public static DateTime GetServerDateTime(IDb db, bool local)
      {
         if (db == null)
            throw new ArgumentNullException("db");
         // A SELECT with no table returns the server clock, local or UTC as chosen by the local
         // flag.
         var select = new SqlSelect();
         select.AddField(GetCurrentTimeFunction(local));
         return db.ExecuteScalar<DateTime>(select);
      }

      #endregion
   }
}
