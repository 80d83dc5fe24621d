/*
 * A table whose raw name is supplied directly to the constructor, which rejects a null or empty
 * name.
 */
using System;

namespace EvneNo.Data
{
	public class DbCustomTable : DbTable
	{
		public DbCustomTable(String rawTableName)
		{
			if (string.IsNullOrEmpty(rawTableName))
			{
				throw new ArgumentException("rawTableName cannot be null or empty.", "rawTableName");
			}

			RawTableName = rawTableName;
		}

		public override string RawTableName { get; }
	}
}
