// Stand-in for Telerik's RadObservableCollection<T>: an ObservableCollection whose change notifications can be held back.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Telerik.Windows.Data
{
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        private bool changedWhileSuspended;

        public bool NotificationsSuspended { get; private set; }

        public void SuspendNotifications()
        {
            NotificationsSuspended = true;
        }

        // Raises one Reset for everything that changed while suspended.
        public void ResumeNotifications()
        {
            NotificationsSuspended = false;
            if (!changedWhileSuspended)
            {
                return;
            }

            changedWhileSuspended = false;
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void AddRange(IEnumerable<T> items)
        {
            bool suspend = !NotificationsSuspended;
            if (suspend)
            {
                SuspendNotifications();
            }

            foreach (T item in items)
            {
                Add(item);
            }

            if (suspend)
            {
                ResumeNotifications();
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (NotificationsSuspended)
            {
                changedWhileSuspended = true;
                return;
            }

            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!NotificationsSuspended)
            {
                base.OnPropertyChanged(e);
            }
        }
    }
}
