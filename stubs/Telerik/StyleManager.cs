// Stand-in for Telerik's StyleManager and its themes: keeps the application theme that was set.
namespace Telerik.Windows.Controls
{
    public class Theme
    {
    }

    public class Windows7Theme : Theme
    {
    }

    public static class StyleManager
    {
        public static Theme ApplicationTheme { get; set; }
    }
}
