/*
 * Creates T inside a new AppDomain that has a unique name and the current domain's setup, and
 * exposes it through Value as a cross-domain proxy. Dispose unloads that domain, after which calls
 * through Value fail.
 */
using System;
using System.Security.Policy;

namespace EvneNo {
    public sealed class IsolatedDomain<T>: IDisposable where T: MarshalByRefObject {
        AppDomain domain;

        public IsolatedDomain() {
            domain = AppDomain.CreateDomain("Isolated:" + Guid.NewGuid(), null, AppDomain.CurrentDomain.SetupInformation);
            var type = typeof(T);
            try {
                Value = (T)domain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
            } catch {
                // No object is handed out to dispose, so the new domain is unloaded here.
                Dispose();
                throw;
            }
        }

        public T Value { get; }

        public void Dispose() {
            if(domain != null) {
                AppDomain.Unload(domain);
                // Clearing the field makes repeated Dispose calls do nothing.
                domain = null;
            }
        }
    }
}
