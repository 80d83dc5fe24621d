/*
 * Typed wrapper over DependencyObject.GetValue that rejects a null object and casts the stored
 * value to T, so a stored value of another type makes the cast throw.
 */
using System;
using System.Windows;

namespace EvneNo
{
    public static class DependencyObjectExtensions
    {
        public static T GetValue<T>(this DependencyObject obj, DependencyProperty dependencyProperty)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            return (T)obj.GetValue(dependencyProperty);
        }
    }
}
