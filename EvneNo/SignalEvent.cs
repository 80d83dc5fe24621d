/*
 * Keeps a boolean flag that any thread can set, clear or read atomically without a lock, and that
 * can start out set.
 */
using System.Threading;

namespace EvneNo
{
    public class SignalEvent
    {
        /// <summary>
        /// 1 means set and 0 means cleared; all access goes through Interlocked.
        /// </summary>
        int value;

        public SignalEvent()
            : this(false)
        {
        }

        public SignalEvent(bool initialState)
        {
            if (initialState)
            {
                Set();
            }
        }

        public void Set()
        {
            Interlocked.Exchange(ref value, 1);
        }

        public void Reset()
        {
            Interlocked.Exchange(ref value, 0);
        }

        /// <summary>
        /// Swapping 0 for 0 never changes the value, so this call works as an atomic read of the
        /// current flag.
        /// </summary>
        public bool IsSet => Interlocked.CompareExchange(ref value, 0, 0) == 1;
    }
}
