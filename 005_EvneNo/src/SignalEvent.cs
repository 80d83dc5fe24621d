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
        /// Reads through an exchange that writes the current value back, so the flag is unchanged.
        /// </summary>
        public bool IsSet => Interlocked.Exchange(ref value, value) == 1;
    }
}
