/*
 * An IDisposable whose Dispose does nothing, for callers that must hold one.
 */
using System;

namespace EvneNo {
    public sealed class DummyDisposable: IDisposable {
        public void Dispose() {}
    }
}
