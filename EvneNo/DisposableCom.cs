using System;
using System.Runtime.InteropServices;

namespace EvneNo
{
    /// <summary>
    /// Releases the wrapped COM object on dispose; a null object is allowed.
    /// </summary>
    public class DisposableCom : IDisposable
    {
        private object comObject;

        public DisposableCom(object comObject)
        {
            this.comObject = comObject;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
            comObject = null;
        }
    }
}
