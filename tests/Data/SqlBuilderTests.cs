/*
 * Pins the exact SQL text produced by the SQL builder classes. Each statement is built in code and
 * compared with its ToString() output after "\r\n" is turned into "\n" by Sql. It covers selects
 * with joins, conditions, grouping and FOR XML; paged selects and their count form; selects
 * rejected as invalid; CTE helpers; computed select fields; inserts; deletes; and table variables
 * with table-valued parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using Microsoft.SqlServer.Server;
using Xunit;

namespace EvneNo.Tests.Data {
    public class SqlBuilderTests {
        /// <summary>
        /// Fields come out qualified with the table, as [Users].[Name]. The Id field inherited from
        /// DbTableWithId gives [Users].[Id].
        /// </summary>
        class Users : DbTableWithId {
            public override string RawTableName => "Users";
            public SqlFieldName Name => GetFieldName("Name");
        }

        class Item {
            public long Id { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// The SqlMetaData columns give the column list, and TypeName is the type named in the
        /// DECLARE of the table variable.
        /// </summary>
        class ItemType : DbTableType {
            public ItemType() {
                columns.Add(new SqlMetaData("Id", SqlDbType.BigInt));
                columns.Add(new SqlMetaData("Name", SqlDbType.NVarChar, 50));
            }
            public override string TypeName => "dbo.ItemType";
        }

        static readonly Users U = new Users();

        static void Sql(string expected, object actual) {
            Assert.Equal(expected, actual.ToString().Replace("\r\n", "\n"));
        }

        [Fact]
        public void SelectWithJoinsConditionsGroupingAndOrder() {
            // The FROM alias "u" is written, yet fields from U stay qualified as [Users], as the
            // expected text shows.
            var s = new SqlSelect(U) { Distinct = true, Top = 5, FromAlias = "u" };
            s.AddField(U.Name, "UserName");
            s.Fields.Add(new SqlAggregateField("Amount", SqlAggregationType.Sum, "Total") { Distinct = true });
            s.Joins.Add(new SqlJoin("[Orders]", "[Orders].[UserId]", U.Id));
            s.Joins.Add(new SqlJoin(SqlJoinType.Left, "[Notes]", "[Notes].[UserId]", U.Id) { TableAlias = "n" });
            s.Joins.Add(new SqlJoin(SqlJoinType.Right, "[X]", new SqlSimpleClause("1 = 1")));
            s.Joins.Add(new SqlApply(new SqlFuncCall("dbo.Items", U.Id), SqlApplyType.Outer));
            // With no mode given, a string becomes a Unicode literal with doubled quotes:
            // N'O''Neil'.
            s.Where.Add(U.Name, SqlComparisonOperator.Equals, "O'Neil");
            // Auto mode writes ints bare and strings as N'…'. Guid mode writes a plain quoted
            // Guid.
            s.Where.Add("Kind", SqlComparisonOperator.In, ValueMode.Auto, new[] { 1, 2 });
            s.Where.Add("Code", SqlComparisonOperator.In, ValueMode.Auto, new List<string> { "a", "b" });
            s.Where.Add(U.Id, SqlComparisonOperator.In, ValueMode.Guid, new[] { Guid.Empty });
            s.Where.Add(new SqlCondition("Age", SqlComparisonOperator.Between, ValueMode.Raw, 18, 65));
            s.Where.Add("Deleted", SqlComparisonOperator.IsNotNull);
            s.Where.Add(new SqlSimpleClause("Flags & 4 = 0"));
            // A nested condition group joined with OR is wrapped in parentheses inside the outer
            // AND list.
            var either = new SqlConditions(false) { Aggregate = SqlLogicalOperator.Or };
            either.Add("A", SqlComparisonOperator.GreaterOrEqual, ValueMode.Raw, 1);
            // String mode gives 'x' with no N prefix, unlike the Auto strings above.
            either.Add("B", SqlComparisonOperator.Equals, ValueMode.String, "x");
            s.Where.Add(either);
            s.GroupBy.Add(U.Name);
            s.Having.Add(new SqlCondition("SUM(Amount)", SqlComparisonOperator.GreaterOrEqual, ValueMode.Raw, 10));
            s.Order.Add(new FieldOrder("UserName", true));
            s.ForXml = true;
            // Each JOIN line ends in a space before its newline, and the text must match that
            // exactly.
            Sql("SELECT DISTINCT TOP (5) [Users].[Name] AS [UserName],SUM(DISTINCT Amount) AS [Total]\n" +
                "FROM [Users] AS u\n" +
                "INNER JOIN [Orders] ON [Orders].[UserId] = [Users].[Id] \n" +
                "LEFT OUTER JOIN [Notes] AS n ON [Notes].[UserId] = [Users].[Id] \n" +
                "RIGHT OUTER JOIN [X] ON 1 = 1 \n" +
                "OUTER APPLY dbo.Items([Users].[Id])\n" +
                "WHERE [Users].[Name] = N'O''Neil' AND Kind IN (1,2) AND Code IN (N'a',N'b') AND [Users].[Id] IN ('00000000-0000-0000-0000-000000000000')" +
                " AND Age BETWEEN 18 AND 65 AND Deleted IS NOT NULL AND Flags & 4 = 0 AND (A >= 1 OR B = 'x')\n" +
                "GROUP BY [Users].[Name]\n" +
                "HAVING SUM(Amount) >= 10\n" +
                "ORDER BY UserName DESC\nFOR XML RAW, TYPE\n", s);
            // Without an apply type, CROSS APPLY is written, and Alias adds "AS f".
            Sql("CROSS APPLY dbo.F(1) AS f", new SqlApply(new SqlFuncCall("dbo.F", "1")) { Alias = "f" });
        }

        [Fact]
        public void PagingWrapsTheSelectAndCountDropsPagingAndOrder() {
            var s = new SqlSelect("[T]");
            s.AddField("Name");
            s.Order.Add(new FieldOrder("Name"));
            s.Where.Add("A", SqlComparisonOperator.Equals, 1);
            // Start 20 with limit 10 selects rows 21 to 30 (start + 1 to start + limit). The ORDER
            // BY moves into ROW_NUMBER() OVER inside the PagingTable CTE.
            s.SetPagingInfo(new PagingData(20, 10));
            Sql("WITH PagingTable AS\n(\nSELECT Name, ROW_NUMBER() OVER (ORDER BY Name) AS [PagingRowNumber]\nFROM [T]\nWHERE A = 1\n) \n" +
                "SELECT *\nFROM PagingTable\nWHERE PagingRowNumber BETWEEN 21 AND 30\nORDER BY PagingRowNumber", s);

            // It returns null and rewrites s in place. The fields become COUNT(*), and paging and
            // ORDER BY are dropped.
            Assert.Null(s.ConvertToSqlCount(10));
            Sql("SELECT COUNT(*)\nFROM [T]\nWHERE A = 1", s);

            // AutoGroup puts each non-aggregate field into GROUP BY.
            var grouped = new SqlSelect("[T]") { AutoGroup = true };
            grouped.AddField("Kind");
            grouped.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count, "N"));
            Sql("SELECT Kind,COUNT(*) AS [N]\nFROM [T]\nGROUP BY Kind", grouped);
        }

        [Fact]
        public void RefusesSelectsThatWouldBeInvalid() {
            // No fields throws. Paging with no ORDER BY throws. HAVING with no GROUP BY throws.
            Assert.Throws<ApplicationException>(() => new SqlSelect("[T]").ToString());
            var paged = new SqlSelect("[T]");
            paged.AddField("A");
            paged.SetPagingInfo(new PagingData(0, 10));
            Assert.Throws<ApplicationException>(() => paged.ToString());
            var having = new SqlSelect("[T]");
            having.AddField("A");
            having.Having.Add(new SqlCondition("COUNT(*)", SqlComparisonOperator.GreaterOrEqual, ValueMode.Raw, 2));
            Assert.Throws<ApplicationException>(() => having.ToString());
        }

        [Fact]
        public void CteWithNotExistsCondition() {
            SqlCondition condition;
            // The out parameter receives a NOT EXISTS test that links the CTE's Id to the column
            // passed in.
            var cte = SqlHelper.GetExtendedObjectsCte("[t].[object_id]", out condition);
            Sql("WITH ExtendedObjects AS\n(\nSELECT major_id AS [Id]\nFROM sys.extended_properties\n" +
                "WHERE class_desc = N'OBJECT_OR_COLUMN' OR name = N'microsoft_database_tools_support'\n) ", cte);
            Sql("NOT EXISTS (SELECT *\nFROM ExtendedObjects\nWHERE [ExtendedObjects].[Id] = [t].[object_id])", condition);
            // The CTE begin and end markers combine with plain strings through the + operator into
            // one statement.
            Sql("WITH C AS\n(\nSELECT 1\n) SELECT * FROM C", new CteBeginStatement("C") + "SELECT 1" + new CteEndStatement() + "SELECT * FROM C");
        }

        [Fact]
        public void CaseAggregateFunctionAndEncryptFields() {
            var s = new SqlSelect();
            var kind = new SqlCaseSelectField("K") { ElseValue = "'z'" };
            // The condition and the result are wrapped in parentheses. ElseValue is written as raw
            // text.
            kind.AddWhen("Kind", SqlComparisonOperator.Equals, ValueMode.Raw, 1, "'one'");
            s.Fields.Add(kind);
            var deleted = new SqlBoolCaseSelectField("B");
            deleted.AddWhen("Deleted", SqlComparisonOperator.IsNotNull);
            s.Fields.Add(deleted);
            s.Fields.Add(new SqlAggregateField("Id", SqlAggregationType.Max));
            s.Fields.Add(new SqlSelectFuncField(new SqlFuncCall("LEN", "Name"), "L"));
            // The quote in the pass phrase is doubled, and the '{' passes through unchanged.
            s.Fields.Add(new SqlEncryptSelectField("Secret", "E") { Password = "p'w{" });
            // The wrapper substitutes the inner field's text for {0}. An aggregate without an
            // alias, like MAX(Id), gets no AS.
            s.Fields.Add(new SqlSelectFieldRuntimeWrapper(new SqlSelectField("Name"), "UPPER({0})"));
            s.Fields.Add(new SqlSelectPathNameField(U.Name));
            Sql("SELECT (CASE WHEN (Kind = 1) THEN ('one') ELSE ('z') END) AS [K]," +
                "CAST((CASE WHEN (Deleted IS NOT NULL) THEN (1) ELSE (0) END) as bit) AS [B],MAX(Id),LEN(Name) AS [L]," +
                "CONVERT(VARBINARY(MAX), EncryptByPassPhrase('p''w{', Secret)) AS [E],UPPER(Name),[Users].[Name].PathName()\n", s);
            Sql("UPPER([Users].[Name].PathName())", new SqlSelectFieldRuntimeWrapper(new SqlSelectPathNameField(U.Name), "UPPER({0})"));
            // With false, the function is selected as a scalar. With the default, it is the FROM
            // source.
            Sql("SELECT dbo.F(1)\n", new SqlSelectFunc(new SqlFuncCall("dbo.F", "1"), false));
            Sql("SELECT *\nFROM dbo.T(1)", new SqlSelectFunc(new SqlFuncCall("dbo.T", "1")));
        }

        [Fact]
        public void InsertWithValuesOutputSelectIdOrSourceSelect() {
            // The true argument appends ";SELECT SCOPE_IDENTITY()". The archive insert below,
            // built without it, has none.
            var insert = new SqlInsert(U, true);
            insert.AddField("Name", "a'b");
            insert.AddField("Age", 3);
            insert.AddField("Data", new byte[] { 1, 255 });
            // The DateTime is written as 'yyyyMMdd HH:mm:ss.fff' (2021-03-05 14:07:09.123 gives
            // '20210305 14:07:09.123').
            insert.AddField("Created", ValueMode.String, new DateTime(2021, 3, 5, 14, 7, 9, 123));
            insert.AddField("Flag", (object)true);
            insert.AddField("Price", 9.5);
            // A field without a value is written as NULL.
            insert.Fields.Add(new SqlInsertField("Title"));
            insert.Output.Fields.Add("Id");
            var culture = CultureInfo.CurrentCulture;
            // fi-FI uses a decimal comma, so the expected 9.5 shows that numbers are formatted
            // independently of the current culture. The finally block restores the culture for the
            // other tests.
            CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
            try {
                Sql("INSERT INTO [Users] (Name,Age,Data,Created,Flag,Price,Title) OUTPUT inserted.[Id] VALUES (N'a''b',3,0x01FF,'20210305 14:07:09.123',1,9.5,NULL);SELECT SCOPE_IDENTITY()", insert);
            } finally {
                CultureInfo.CurrentCulture = culture;
            }

            var archive = new SqlInsert("[Archive]");
            archive.AddField("Name");
            var source = new SqlSelect(U);
            source.Where.Add("Age", SqlComparisonOperator.Equals, ValueMode.Raw, 3);
            // The select becomes the insert's source. It has no fields of its own and takes the
            // insert's column list, hence "SELECT Name".
            source.SetAsTableSource(archive);
            Sql("INSERT INTO [Archive] (Name)\nSELECT Name\nFROM [Users]\nWHERE Age = 3", archive);
        }

        [Fact]
        public void DeleteAndIfAroundCount() {
            var delete = new SqlDelete(U);
            delete.Where.Add(U.Id, SqlComparisonOperator.In, ValueMode.Auto, new[] { 1L, 2L });
            Sql("DELETE FROM [Users]\nWHERE [Users].[Id] IN (1,2)", delete);

            var count = new SqlStatementCollection { new SqlSimpleClause("SELECT 1") };
            // With start 0, the statements are wrapped in IF @@ROWCOUNT >= 50 … END and prefixed
            // with SET XACT_ABORT ON.
            Sql("IF @@ROWCOUNT >= 50\nBEGIN\nSET XACT_ABORT ON;;\nSELECT 1;\nEND\n", new PagingData(0, 50).WrapCountSql(count));
            // With start 50, the same collection comes back unwrapped.
            Assert.Same(count, new PagingData(50, 50).WrapCountSql(count));
        }

        [Fact]
        public void TableVariablesAndTableValuedParameters() {
            var ids = (SqlDataTable<int>)SqlHelper.ToTable(new[] { 1, 2 });
            var statements = new SqlStatementCollection();
            // The default collection adds SET XACT_ABORT ON and ends each statement with ';'.
            // CreateStatements declares the variable, adds one INSERT per row and returns the
            // variable's name with '@'.
            Assert.Equal("@ids", ids.CreateStatements("ids", statements).TableName);
            Sql("SET XACT_ABORT ON;;\nDECLARE @ids Int32ValuesTable;\nINSERT INTO @ids (Id) VALUES (1);\nINSERT INTO @ids (Id) VALUES (2);\n", statements);
            var rows = new List<string>();
            // Enumerating the table gives one record per value, with SQL metadata, in the form
            // used for a table-valued parameter.
            foreach (var record in ids)
                rows.Add(record.GetInt32(0) + " " + record.GetSqlMetaData(0).SqlDbType);
            Assert.Equal(new[] { "1 Int", "2 Int" }, rows);

            // A Pair maps to columns Id and Value. Here the Guid is written as N'…' and the type
            // name is passed explicitly. A collection created with false adds no XACT_ABORT prefix
            // and no ';'.
            var pairs = (SqlDataTable<Pair<Guid, string>>)SqlHelper.ToTable(new[] { new Pair<Guid, string>(Guid.Empty, "a'") });
            statements = new SqlStatementCollection(false);
            pairs.CreateStatements("p", statements, "dbo.PairTable");
            Sql("DECLARE @p dbo.PairTable\nINSERT INTO @p (Id,Value) VALUES (N'00000000-0000-0000-0000-000000000000',N'a''')\n", statements);

            statements = new SqlStatementCollection(false);
            // ItemType maps the Item properties to its columns Id and Name.
            SqlHelper.ToTable(new[] { new Item { Id = 7, Name = "n" } }, new ItemType()).CreateStatements("items", statements);
            Sql("DECLARE @items dbo.ItemType\nINSERT INTO @items (Id,Name) VALUES (7,N'n')\n", statements);

            var table = new SqlTableVariable("t");
            table.Add(new SqlTableColumn("Id", SqlDbType.Int) { PrimaryKey = true });
            table.Add(new SqlTableColumn("Name", SqlDbType.NVarChar, 20));
            Sql("DECLARE @t TABLE\n(\n\nId INT PRIMARY KEY,\nName NVARCHAR(20)\n)\n", table);
            // An insert built on the table variable lists all of its columns and gives NULL for
            // each.
            Sql("INSERT INTO @t (Id,Name) VALUES (NULL,NULL)", new SqlInsert(table));
        }
    }
}
