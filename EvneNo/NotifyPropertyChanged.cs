using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace EvneNo {
    /// <summary>
    /// A base for objects that tell their listeners when a property changes.
    /// </summary>
    [DataContract]
    public class NotifyPropertyChanged: INotifyPropertyChangedExt {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void INotifyPropertyChangedExt.RaisePropertyChanged(string propertyName) {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs from the field.
        /// </summary>
        /// <returns>true when the value changed.</returns>
        protected bool ChangeProperty<T>(string propertyName, ref T field, T value) {
            if(EqualityComparer<T>.Default.Equals(field, value)) {
                return false;
            }
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
