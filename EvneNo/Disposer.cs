using System;

namespace EvneNo {
    /// <summary>
    /// Owns a disposable object until it is detached; disposing the disposer disposes the object.
    /// The disposer can be given a new object after it was disposed.
    /// </summary>
    public class Disposer<T>: IDisposable where T: class, IDisposable {
        public T Object { get; set; }

        public T Detach() {
            var result = Object;
            Object = null;
            return result;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if(disposing) {
                Detach()?.Dispose();
            }
        }
    }
}
