/*
 * Builds a SELECT over Orders left-joined to Customers, with three conditions, a sort and paging,
 * and only prints its SQL, so the @Country and @MinTotal names are never bound. It then creates a
 * SQLite file in the temp folder, inserts three customers through parameterized commands and reads
 * them back. That part needs the connection opened before any command runs and disposed before the
 * file is deleted.
 */
using System;
using System.Data;
using System.IO;
using EvneNo;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace DataExample
{
    public static class Program
    {
        public static int Main()
        {
            var select = new SqlSelect("Orders") { FromAlias = "o" };
            select.AddField("o.Id");
            select.AddField("c.Name", "Customer");
            select.AddField("o.Total");
            select.Joins.Add(new SqlJoin(SqlJoinType.Left, "Customers", "c.Id", "o.CustomerId") { TableAlias = "c" });
            select.Where.Add("c.Country", SqlComparisonOperator.Equals, ValueMode.Raw, "@Country");
            select.Where.Add("o.Total", SqlComparisonOperator.GreaterOrEqual, ValueMode.Raw, "@MinTotal");
            select.Where.Add("o.Shipped", SqlComparisonOperator.IsNotNull);
            select.Order.Add(new FieldOrder("o.Total", true));
            select.SetPagingInfo(new PagingData(20, 10));
            Console.WriteLine("Third page of 10 orders:");
            // Writing the object prints whatever its ToString returns; this query is never
            // executed against any database.
            Console.WriteLine(select);
            Console.WriteLine();

            var path = Path.Combine(Path.GetTempPath(), "DataExample.sqlite");
            // Deleting a missing file is not an error, and removing a leftover one keeps CREATE
            // TABLE from failing on an existing table.
            File.Delete(path);
            using (var db = SQLiteDataHelper.Create(path, null, false))
            {
                db.OpenConnection();
                db.ExecuteNonQuery(new SqlSimpleClause("CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL, Country TEXT)"));
                // Id is left out, so SQLite numbers the rows itself; in the fresh table Anna, Bert
                // and Chris get 1, 2 and 3.
                var rows = new[] { Tuple.Create("Anna", "NO"), Tuple.Create("Bert", "SE"), Tuple.Create("Chris", "NO") };
                foreach (var row in rows)
                {
                    using (var insert = db.CreateCommand(new SqlSimpleClause("INSERT INTO Customers (Name, Country) VALUES (" + SQLiteDataHelper.Param + ", " + SQLiteDataHelper.Param + ")")))
                    {
                        SQLiteDataHelper.AddParameter(insert, DbType.String).Value = row.Item1;
                        SQLiteDataHelper.AddParameter(insert, DbType.String).Value = row.Item2;
                        insert.ExecuteNonQuery();
                    }
                }

                var read = new SqlSelect("Customers");
                read.AddField("Id");
                read.AddField("Name");
                read.Order.Add(new FieldOrder("Name"));
                Console.WriteLine("Customers in {0}:", path);
                using (var reader = db.CreateReader(read))
                {
                    while (reader.Read())
                    {
                        // Columns are read by position, following the order of the AddField calls:
                        // 0 is Id and 1 is Name.
                        Console.WriteLine("  {0} {1}", reader.GetLong(0), reader.GetString(1));
                    }
                }
            }
            // This runs after the using block, so the database is disposed before its file is
            // removed.
            File.Delete(path);
            return 0;
        }
    }
}
