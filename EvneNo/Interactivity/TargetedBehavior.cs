/*
 * Behavior base with a bindable Target. Subclasses override SubscribeTarget to hook or unhook the
 * target, and this class calls it on attach, on detach and on each Target change while attached.
 * Changes made before attaching are not forwarded; OnAttached then subscribes whatever Target
 * holds at that point.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace EvneNo.Interactivity
{
    public abstract class TargetedBehavior<TSource, TTarget> : BaseBehavior<TSource>
        where TSource : DependencyObject
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(TTarget), typeof(TargetedBehavior<TSource, TTarget>),
                new PropertyMetadata(OnTargetChanged));

        private static void OnTargetChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            TargetedBehavior<TSource, TTarget> behavior = (TargetedBehavior<TSource, TTarget>)dependencyObject;
            // Before attach, the change is skipped and OnAttached picks up the current Target
            // instead, so the target is not subscribed twice.
            if (behavior.AssociatedObject != null)
            {
                behavior.OnTargetChanged((TTarget)e.OldValue, (TTarget)e.NewValue);
            }
        }

        protected TargetedBehavior(bool autoDetach = false)
            : base(autoDetach)
        {
        }

        [CustomPropertyValueEditor(CustomPropertyValueEditor.ElementBinding)]
        public TTarget Target
        {
            get { return this.GetValue<TTarget>(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        /// <summary>
        /// Called with subscribe true or false, and the target may be null, as with the old value
        /// on the first assignment.
        /// </summary>
        protected virtual void SubscribeTarget(TTarget target, bool subscribe)
        {
        }

        protected virtual void OnTargetChanged(TTarget oldValue, TTarget newValue)
        {
            SubscribeTarget(oldValue, false);
            SubscribeTarget(newValue, true);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            SubscribeTarget(Target, true);
        }

        protected override void OnDetaching()
        {
            SubscribeTarget(Target, false);

            base.OnDetaching();
        }
    }
}
