namespace EvneNo.Data.SqlBuilder
{
   /// <summary>
   /// Sorts by a select field; it follows the field through SqlSelect.ReplaceField and RemoveField.
   /// </summary>
   public class SqlSelectFieldOrder : FieldOrder
   {
      public SqlSelectFieldOrder( SqlSelectField field, bool descending = false )
         : base( null, descending )
      {
         SqlField = field;
      }

      public SqlSelectField SqlField { get; set; }

      public override string ToString()
      {
         return new FieldOrder( SqlField.GetProcessedField(), Descending ).ToString();
      }
   }
}
