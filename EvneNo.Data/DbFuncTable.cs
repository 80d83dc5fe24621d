/*
 * Base for tables backed by a function. Its string form, including the implicit conversion, is the
 * function name, and a null table converts to null.
 */
using System;

namespace EvneNo.Data
{
	public abstract class DbFuncTable : DbTable
	{
		public abstract String FuncName { get; }

		public override String ToString()
		{
			return FuncName;
		}

		public static implicit operator String(DbFuncTable table)
		{
			return table?.ToString();
		}

		#region Constructors

		protected DbFuncTable()
		{
		}

		#endregion
	}
}
