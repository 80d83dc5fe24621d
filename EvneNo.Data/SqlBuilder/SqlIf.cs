using System.Text;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// IF conditions BEGIN statements END.
   /// </summary>
   public class SqlIf : ISqlClause
   {
      public SqlIf()
      {
         Conditions = new SqlConditions( false );
         Statements = new SqlStatementCollection();
      }

      public SqlConditions Conditions { get; private set; }

      public SqlStatementCollection Statements { get; set; }

      public override string ToString()
      {
         var sb = new StringBuilder( "IF " );
         sb.Append( Conditions );
         sb.AppendLine();
         sb.AppendLine( "BEGIN" );
         sb.Append( Statements );
         sb.Append( "END" );
         return sb.ToString();
      }
   }
}
