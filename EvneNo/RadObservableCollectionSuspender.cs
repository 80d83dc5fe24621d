/*
 * Disposable scope that suspends notifications on a RadObservableCollection and, when asked,
 * clears it as the scope starts. Dispose resumes notifications only if this scope did the
 * suspending, so nested scopes leave resuming to the outermost one.
 */
using System;
using Telerik.Windows.Data;

namespace EvneNo
{
    public static class RadObservableCollectionSuspender
    {
        public static IDisposable CreateSuspendScope<T>(this RadObservableCollection<T> collection, bool clear = false)
        {
            return new Suspender<T>(collection, clear);
        }

        private sealed class Suspender<T> : IDisposable
        {
            private readonly RadObservableCollection<T> collection;
            private readonly bool resume;

            public Suspender(RadObservableCollection<T> collection, bool clear)
            {
                if (collection == null)
                {
                    throw new ArgumentNullException(nameof(collection));
                }

                this.collection = collection;

                // If an outer scope already suspended notifications, resume stays false and this
                // scope's Dispose does nothing.
                if (!collection.NotificationsSuspended)
                {
                    collection.SuspendNotifications();
                    this.resume = true;
                }

                // Clearing happens after suspension, so it falls inside the held-back batch.
                if (clear && collection.Count > 0)
                {
                    collection.Clear();
                }
            }

            public void Dispose()
            {
                if (this.resume)
                {
                    this.collection.ResumeNotifications();
                }
            }
        }
    }
}
