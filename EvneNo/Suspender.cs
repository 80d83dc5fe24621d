/*
 * Counts open suspension scopes with atomic operations, so several threads may open and close
 * them, and Suspended is true while the count is above zero. Each scope lowers the count at most
 * once, because Interlocked.Exchange clears its owner on the first Dispose and makes a second
 * Dispose do nothing.
 */
using System;
using System.Threading;

namespace EvneNo
{
    /// <summary>
    /// Suspended while any scope is open; scopes may nest.
    /// </summary>
    public class Suspender
    {
        private int count;

        public bool Suspended => Volatile.Read(ref count) > 0;

        public IDisposable Scope()
        {
            Interlocked.Increment(ref count);
            return new SuspendScope(this);
        }

        private sealed class SuspendScope : IDisposable
        {
            private Suspender owner;

            public SuspendScope(Suspender owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                var suspender = Interlocked.Exchange(ref owner, null);
                if (suspender != null)
                {
                    Interlocked.Decrement(ref suspender.count);
                }
            }
        }
    }
}
