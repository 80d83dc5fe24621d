// Stand-in for Telerik's RadDragAndDropManager: its drag and drop routed events and their handlers (no drag engine raises them).
using System;
using System.Windows;

namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// Carries no drag data, unlike Telerik's DragDropEventArgs, whose Options give the source,
    /// destination and payload.
    /// </summary>
    public class DragDropEventArgs : RadRoutedEventArgs
    {
    }

    /// <summary>
    /// There is no QueryResult here, unlike Telerik's query arguments, where a handler sets it to
    /// allow or refuse the drag or drop.
    /// </summary>
    public class DragDropQueryEventArgs : DragDropEventArgs
    {
    }

    public static class RadDragAndDropManager
    {
        public static readonly RoutedEvent DropQueryEvent = Register<DragDropQueryEventArgs>("DropQuery");
        public static readonly RoutedEvent DropInfoEvent = Register<DragDropEventArgs>("DropInfo");
        public static readonly RoutedEvent DragQueryEvent = Register<DragDropQueryEventArgs>("DragQuery");
        public static readonly RoutedEvent DragInfoEvent = Register<DragDropEventArgs>("DragInfo");

        private static RoutedEvent Register<T>(string name)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(EventHandler<T>), typeof(RadDragAndDropManager));
        }

        public static void AddDropQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            ((IInputElement)target).AddHandler(DropQueryEvent, handler);
        }

        public static void RemoveDropQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            ((IInputElement)target).RemoveHandler(DropQueryEvent, handler);
        }

        public static void AddDropInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            ((IInputElement)target).AddHandler(DropInfoEvent, handler);
        }

        public static void RemoveDropInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            ((IInputElement)target).RemoveHandler(DropInfoEvent, handler);
        }

        public static void AddDragQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            ((IInputElement)target).AddHandler(DragQueryEvent, handler);
        }

        public static void RemoveDragQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            ((IInputElement)target).RemoveHandler(DragQueryEvent, handler);
        }

        public static void AddDragInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            ((IInputElement)target).AddHandler(DragInfoEvent, handler);
        }

        public static void RemoveDragInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            ((IInputElement)target).RemoveHandler(DragInfoEvent, handler);
        }
    }
}
