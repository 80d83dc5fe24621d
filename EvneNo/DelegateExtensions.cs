/*
 * Null-safe invocation helpers for delegates. Each overload does nothing when the delegate is null
 * and otherwise calls it through DynamicInvoke. Arguments are therefore checked at run time, and
 * exceptions from handlers arrive wrapped in TargetInvocationException.
 */
using System;

namespace EvneNo {
    public static class DelegateExtensions {
        // ReSharper disable PossibleNullReferenceException
        public static void Call(this Delegate @delegate, object sender, EventArgs e) {
            @delegate?.DynamicInvoke(sender, e);
        }

        public static void Call<T>(this TypedEventHandler<T> @delegate, T data) {
            @delegate?.DynamicInvoke(data);
        }

        public static void Call(this EmptyEventHandler @delegate) {
            @delegate?.DynamicInvoke();
        }

        public static void Call<TSender, TArgs>(this TypedEventHandler<TSender, TArgs> @delegate, TSender sender, TArgs args) {
            @delegate?.DynamicInvoke(sender, args);
        }
        // ReSharper restore PossibleNullReferenceException
    }
}
