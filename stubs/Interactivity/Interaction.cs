// Stand-in for System.Windows.Interactivity's Interaction.Behaviors: the behaviors of an element.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            BehaviorCollection behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }

            return behaviors;
        }
    }

    /// <summary>
    /// Added behaviors stay unattached, unlike the library's collection, which attaches each to its
    /// element.
    /// </summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        internal BehaviorCollection()
        {
        }
    }
}
