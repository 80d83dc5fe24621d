// Stand-in for System.Windows.Interactivity's IAttachedObject: an object that attaches to a DependencyObject.
namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }
}
