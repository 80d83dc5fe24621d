/*
 * Base behavior that, when AutoDetach is on, ties itself to the associated element's
 * Unloaded/Loaded cycle on first attach, so it detaches and reattaches along with the element.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace EvneNo.Interactivity
{
    public class BaseBehavior<TSource> : Behavior<TSource>
        where TSource : DependencyObject
    {
        private bool autoDetachSet;

        protected BaseBehavior(bool autoDetach = false)
        {
            AutoDetach = autoDetach;
        }

        public bool AutoDetach { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();

            // Reattaching from the Loaded handler runs OnAttached again, and the flag stops the
            // handlers being registered a second time.
            if (AutoDetach && !autoDetachSet)
            {
                autoDetachSet = true;
                this.SetAutoDetach();
            }
        }
    }
}
