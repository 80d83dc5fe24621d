/*
 * Holds the short text codes for six kinds of database object and converts a DbObjectType value
 * into its code.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Data
{
    public static class DbObjectTypeCodes
    {
        public const string Table = "U";
        public const string View = "V";
        public const string StoredProcedure = "P";
        public const string ScalarFunction = "FN";
        public const string InlineTableValuedFunction = "IF";

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Multi")]
        public const string MultiStatementTableValuedFunction = "TF";


        /// <summary>
        /// Maps each of the six named DbObjectType members to its constant, e.g. ScalarFunction
        /// gives "FN". Any other value, including an undefined integer cast to the enum, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string ObjectTypeToTypeCode(DbObjectType type)
        {
            switch (type)
            {
                case DbObjectType.Table:
                    return Table;

                case DbObjectType.View:
                    return View;

                case DbObjectType.StoredProcedure:
                    return StoredProcedure;

                case DbObjectType.ScalarFunction:
                    return ScalarFunction;

                case DbObjectType.InlineTableValuedFunction:
                    return InlineTableValuedFunction;

                case DbObjectType.MultiStatementTableValuedFunction:
                    return MultiStatementTableValuedFunction;

                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
