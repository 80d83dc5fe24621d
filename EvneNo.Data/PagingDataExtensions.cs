/*
 * On the first page, wraps the count statements in IF @@ROWCOUNT >= Limit, so the count runs only
 * when the page came back full. For example, with Limit 20, a page of 12 rows skips the count.
 * Later pages return the statements unchanged.
 */
using EvneNo.Data.SqlBuilder;
using System;

namespace EvneNo.Data
{
	public static class PagingDataExtensions
	{
		public static SqlStatementCollection WrapCountSql(this PagingData data, SqlStatementCollection countSqlStatements)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			if (countSqlStatements == null)
			{
				throw new ArgumentNullException("countSqlStatements");
			}

			if (data.Start == 0)
			{
				var sqlIf = new SqlIf();
				sqlIf.Conditions.Add(new SqlCondition("@@ROWCOUNT", SqlComparisonOperator.GreaterOrEqual, ValueMode.Raw, data.Limit));
				sqlIf.Statements = countSqlStatements;

				return new SqlStatementCollection(separateStatements: false)
				{
					sqlIf
				};
			}

			return countSqlStatements;
		}
	}
}
