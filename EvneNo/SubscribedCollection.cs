using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EvneNo
{
    /// <summary>
    /// list with subscribe for INotifyPropertyChanged items.
    /// </summary>
    public class SubscribedCollection<T> : List<T> where T : class, INotifyPropertyChanged
    {
        readonly Action<T, PropertyChangedEventArgs> action;
        readonly Suspender suspender = new Suspender();

        /// <summary>Initializes a new instance of the <see cref="SubscribedCollection{T}" /> class.</summary>
        /// <param name="action">The action.</param>
        public SubscribedCollection(Action<T, PropertyChangedEventArgs> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            this.action = action;
        }

        /// <summary>Suspends the scope.</summary>
        public IDisposable SuspendScope()
        {
            return suspender.Scope();
        }

        /// <summary>
        /// subscribe for collection items
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="mode">The mode.</param>
        /// <exception cref="System.ArgumentNullException">items</exception>
        /// <exception cref="ArgumentNullException"><paramref name="items" /> is <see langword="null" />.</exception>
        public void Subscribe(IEnumerable<T> items, SubscribedCollectionSubscribeMode mode = SubscribedCollectionSubscribeMode.UnsubcribeFirst)
        {
            // Null items are rejected before any mode is applied, so the list is never cleared for
            // an invalid call.
            if (items == null)
                throw new ArgumentNullException(nameof(items));
            if (mode == SubscribedCollectionSubscribeMode.CheckUnique)
            {
                foreach (var item in items)
                {
                    // In CheckUnique mode an item already in the list is neither added nor
                    // subscribed a second time, so its handler runs once per change.
                    if (this.AddUnique(item))
                        item.PropertyChanged += ItemOnPropertyChanged;
                }
            }
            else
            {
                if (mode == SubscribedCollectionSubscribeMode.UnsubcribeFirst)
                {
                    // Detaching from the current items before clearing them stops removed items
                    // from still raising the action.
                    Unsubscribe();
                }

                // Copying to a list first enumerates a lazy sequence only once, so the subscribed
                // items are the same objects that get added.
                var itemsList = items.ToList();
                foreach (var item in itemsList)
                    item.PropertyChanged += ItemOnPropertyChanged;
                AddRange(itemsList);
            }
        }

        /// <summary>
        /// unsubscribe from all collection items
        /// </summary>
        public void Unsubscribe()
        {
            foreach (var item in this)
                item.PropertyChanged -= ItemOnPropertyChanged;
            // Handlers are detached before Clear; after Clear the items could no longer be reached
            // to detach them.
            Clear();
        }

        /// <summary>
        /// unsubscribe from item
        /// </summary>
        /// <param name="item">The item.</param>
        /// <exception cref="System.ArgumentNullException">item</exception>
        public void Unsubscribe(T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            // The handler is detached and the item leaves the list, so it can be subscribed again.
            item.PropertyChanged -= ItemOnPropertyChanged;
            Remove(item);
        }

        void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While a SuspendScope is open, item changes are dropped, not queued for later.
            if (suspender.Suspended)
                return;
            action((T)sender, e);
        }
    }
}
