using System.ComponentModel;

namespace EvneNo {
    public interface INotifyPropertyChangedExt: INotifyPropertyChanged {
        void RaisePropertyChanged(string propertyName);
    }
}
