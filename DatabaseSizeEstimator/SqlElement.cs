/*
 * Keeps a SQL object's name as given and derives a shorter display name for the debugger view; a
 * null or empty name is rejected.
 */
namespace DatabaseSizeEstimator
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("{DisplayName}")]
    public class SqlElement : EvneNo.NotifyPropertyChanged
    {
        public SqlElement(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name cannot be null or empty.", "name");

            Name = name;
            // Brackets go first, then a leading dbo schema: "[dbo].[Orders]" becomes "Orders",
            // while "[Sales].[Orders]" stays "Sales.Orders".
            DisplayName = name.Replace("[", string.Empty).Replace("]", string.Empty);
            if (DisplayName.StartsWith("dbo."))
                DisplayName = DisplayName.Substring("dbo.".Length);
        }

        public string Name { get; private set; }
        public string DisplayName { get; }
    }
}
