/*
 * Base for tables that have an "Id" column. The column's field name is resolved once, in the
 * constructor.
 */
namespace EvneNo.Data
{
	public abstract class DbTableWithId : DbTable
	{
		public const string IdColumnName = "Id";

		#region Constructors

		protected DbTableWithId()
		{
			Id = GetFieldName(IdColumnName);
		}

		#endregion
		
		public SqlBuilder.SqlFieldName Id { get; private set; }
	}
}
