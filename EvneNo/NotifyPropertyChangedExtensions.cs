using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EvneNo {
    public static class NotifyPropertyChangedExtensions {
        /// <summary>
        /// Stores the value and raises PropertyChanged on the object when it differs from the field.
        /// </summary>
        /// <returns>true when the value changed.</returns>
        public static bool ChangeProperty<T>(this INotifyPropertyChangedExt notifier, string propertyName, ref T field, T value) {
            if(EqualityComparer<T>.Default.Equals(field, value)) {
                return false;
            }
            field = value;
            notifier.RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Sets the property of the target named by the expression and raises PropertyChanged with that name
        /// on the object when the value differs.
        /// </summary>
        /// <returns>true when the value changed.</returns>
        public static bool ChangeProperty<TTarget, T>(this INotifyPropertyChangedExt notifier, TTarget target, Expression<Func<T>> property, T value) {
            var info = TypeHelper.ExtractPropertyInfo(property);
            if(EqualityComparer<T>.Default.Equals((T)info.GetValue(target, null), value)) {
                return false;
            }
            info.SetValue(target, value, null);
            notifier.RaisePropertyChanged(info.Name);
            return true;
        }
    }
}
