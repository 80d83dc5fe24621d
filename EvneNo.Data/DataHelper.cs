/*
 * Static helpers that delete rows by id, load a sorted and optionally paged select into a typed
 * result with a total count, look up the names of built-in Windows accounts, and check SQL Server
 * permissions. The delete and load helpers join the caller's connection and transaction when one
 * is given. Otherwise they open their own and commit or roll back only what they started.
 */
using EvneNo.Data.SqlBuilder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;

namespace EvneNo.Data
{
	public static class DataHelper
	{
		/// <summary>
		/// Deletes the rows of table whose Id is in ids, as one DELETE ... WHERE Id IN (...). An
		/// empty list returns before anything is executed.
		/// </summary>
		public static void RemoveDataRows<T>(IDb db, DbTableWithId table, IList<T> ids, Func<IDb, Boolean> extraAction = null)
		{
			if (db == null)
			{
				throw new ArgumentNullException("db");
			}

			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			
			if (ids.IsEmpty())
			{
				return;
			}

			var sql = new SqlDelete(table);
			// Guid id lists are bound in Guid mode. Every other element type is left to Auto.
			sql.Where.Add(table.Id, SqlComparisonOperator.In, typeof(T) == typeof(Guid) ? ValueMode.Guid : ValueMode.Auto, ids);

			// A Serializable transaction is opened only when the connection has none. An existing
			// transaction belongs to the caller, so this method never commits or rolls it back.
			Boolean isTransactionStarted = db.Transaction == null;

			if (isTransactionStarted)
			{
				db.BeginTransaction(IsolationLevel.Serializable);
			}

			try
			{
				db.ExecuteNonQuery(sql);

				// extraAction runs after the delete, inside the same transaction. Returning false
				// rolls back a transaction this method opened. Inside a caller's transaction its
				// result has no effect here.
				if ((extraAction == null || extraAction(db)) && isTransactionStarted)
				{
					db.CommitTransaction();
				}
				else if (isTransactionStarted)
				{
					db.RollbackTransaction();
				}
			}
			catch
			{
				if (isTransactionStarted)
				{
					db.RollbackTransaction();
				}
				throw;
			}
		}

		/// <summary>
		/// Builds a WellKnownSidType member name by appending "Sid" to the value's text. For
		/// example, BuiltinAdministrators resolves to BuiltinAdministratorsSid.
		/// </summary>
		public static String GetBuiltInAccountName<T>(T accountName)
		{
			return GetBuiltInAccountName(EnumUtility.Parse<WellKnownSidType>(accountName + "Sid"));
		}

		public static String GetBuiltInAccountName(WellKnownSidType type)
		{
			// The SID is built with no domain SID and translated to its NT account name.
			return new SecurityIdentifier(type, null).Translate(typeof(NTAccount)).Value;
		}

		public static void RemoveDataRows<T>(DbTableWithId table, IList<T> ids, Func<IDb, Boolean> extraAction = null)
		{
			using (var db = DbHelper.Create())
			{
				RemoveDataRows(db, table, ids, extraAction);
			}
		}

		/// <summary>
		/// Adds paging and ordering to sql, reads each row through creator, then sets Total. A null
		/// db makes the method use its own connection.
		/// </summary>
		public static PagedDataResult<T> LoadItems<T>(IDb db, DataRequestParams info, SqlSelect sql, String defaultSortField, Func<DataRowReader, T> creator)
		{
			if (info == null)
			{
				throw new ArgumentNullException("info");
			}

			if (sql == null)
			{
				throw new ArgumentNullException("sql");
			}

			if (creator == null)
			{
				throw new ArgumentNullException("creator");
			}

			var result = new PagedDataResult<T>();

			if (info.IsPaging)
			{
				sql.SetPagingInfo(info);
			}

			// The default sort field is used only when the request adds no order of its own.
			if (!info.Order.AddToList(sql.Order))
			{
				sql.Order.Add(new FieldOrder(defaultSortField));
			}

			// When db is null, a connection is created and disposed through the Disposer, and
			// reads run under its own ReadCommitted transaction.
			Boolean isDbCreated = db == null;

			using (var disposer = new Disposer<IDb>())
			{
				if (isDbCreated)
				{
					db = disposer.Object = DbHelper.Create();
					db.BeginTransaction(IsolationLevel.ReadCommitted);
				}

				using (var reader = db.CreateReader(sql))
				{
					while (reader.Read())
					{
						result.Data.Add(creator(reader));
					}
				}

				// The total is computed after the reader is closed. It is given the number of rows
				// already fetched.
				result.Total = db.GetTotalCount(sql, result.Data.Count);

				if (isDbCreated)
				{
					db.CommitTransaction();
				}
			}

			return result;
		}

		public static bool HasPermission(IDb db, String name, string securable = null, string securableClass = null)
		{
			if (db == null)
			{
				throw new ArgumentNullException("db");
			}

			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("name cannot be null or empty.", "name");
			}

			// Produces a SQL literal: null becomes NULL, and any other value is quoted with its
			// single quotes doubled.
			Func<String, String> valueToSql = (value) => value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";

			// HAS_PERMS_BY_NAME returns 1 only when the permission is held.
			return db.ExecuteNIntScalar(
				new SqlSimpleClause(String.Format("SELECT HAS_PERMS_BY_NAME({0}, {1}, '{2}')", valueToSql(securable), valueToSql(securableClass), name.Replace("'", "''")))) == 1;
		}
	}
}
