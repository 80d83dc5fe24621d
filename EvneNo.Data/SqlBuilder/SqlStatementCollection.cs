/*
 * Renders a list of SQL clauses as one batch, with each statement on its own line. A top-level
 * collection that separates statements starts with SqlHelper.SetXactAbortOn and ends each
 * statement with a semicolon. Nested collections, which Add marks, skip that prefix, so it appears
 * once per batch. Null items and items whose text is empty are skipped, and a collection with no
 * items yields no text.
 */
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System;

namespace EvneNo.Data.SqlBuilder
{
   public class SqlStatementCollection : List<ISqlClause>, ISqlClause
   {
      public SqlStatementCollection(bool separateStatements = true)
      {
         this.separateStatements = separateStatements;
      }

      public bool Nested
      {
         get ;set;
      }

      public void Add( SqlStatementCollection collection )
      {
         if( collection == null )
            throw new ArgumentNullException( "collection" );

         // The child is marked nested before it is added, so it does not emit its own
         // SetXactAbortOn prefix when rendered inside this batch.
         collection.Nested = true;
         Add( (ISqlClause)collection );
      }

      public override string ToString()
      {
         var builder = new StringBuilder();
         foreach( string statement in ToStringEnumerable() )
         {
            builder.Append( statement );

            // Separate statements in a batch
            if( separateStatements )
               builder.Append( ";" );

            builder.AppendLine();
         }
         return builder.ToString();
      }

      public IEnumerable<string> ToStringEnumerable()
      {
         if( Count == 0 )
         {
            yield break;
         }

         if( !Nested && separateStatements )
            yield return SqlHelper.SetXactAbortOn.ToString();

         foreach( var s in this )
         {
            if( s == null )
               continue;

            var sql = s.ToString();
            if( sql.IsNullOrEmpty() )
               continue;

            yield return sql;
         }
      }

      public List<string> ToList()
      {
         return ToStringEnumerable().ToList();
      }

      private readonly bool separateStatements;
   }
}
