namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// How a value is written into the SQL text (see SqlHelper.GetValue).
   /// </summary>
   public enum ValueMode
   {
      /// <summary>As is (numbers, column names, expressions).</summary>
      Raw,
      /// <summary>N'...'</summary>
      UnicodeString,
      /// <summary>'...'</summary>
      String,
      /// <summary>A GUID, written as '...'.</summary>
      Guid,
      /// <summary>Chosen from the value's type (SqlHelper.GetValueMode).</summary>
      Auto
   }
}
