/*
 * Kinds of database object: table, view, stored procedure, three function kinds.
 */
namespace EvneNo.Data
{
    public enum DbObjectType
    {
        Table,
        View,
        StoredProcedure,
        ScalarFunction,
        InlineTableValuedFunction,
        MultiStatementTableValuedFunction
    }
}
