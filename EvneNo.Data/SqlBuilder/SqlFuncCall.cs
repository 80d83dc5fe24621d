using System.Collections.Generic;

namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// A function call: Name(argument, ...); the arguments are SQL text.
   /// </summary>
   public class SqlFuncCall
   {
      public SqlFuncCall( string name, params string[] arguments )
      {
         Name = name;
         Arguments = new List<string>( arguments ?? new string[ 0 ] );
      }

      public string Name { get; set; }

      public List<string> Arguments { get; private set; }

      public SqlFuncCall Clone()
      {
         return new SqlFuncCall( Name, Arguments.ToArray() );
      }

      public override string ToString()
      {
         return Name + "(" + Arguments.Join( ", " ) + ")";
      }
   }
}
