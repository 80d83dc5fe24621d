/*
 * Base for a SQL Server table-valued type. Subclasses name the type and fill columns, and Columns
 * exposes that same list as a read-only view.
 */
using Microsoft.SqlServer.Server;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvneNo.Data
{
	public abstract class DbTableType
	{
		public abstract string TypeName { get; }

		protected readonly List<SqlMetaData> columns = new List<SqlMetaData>();

		protected DbTableType()
		{
			Columns = columns.AsReadOnly();
		}

		public ReadOnlyCollection<SqlMetaData> Columns { get; private set; }
	}
}
