// Stand-in for Telerik's RadRoutedEventArgs, the routed event arguments of its controls.
using System.Windows;

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
    }
}
