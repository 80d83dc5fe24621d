// Stand-in for a Telerik grid view column: only its header.
namespace Telerik.Windows.Controls.GridView
{
    public class GridViewColumn
    {
        public object Header { get; set; }
    }
}
