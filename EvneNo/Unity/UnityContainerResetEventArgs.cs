using System;
using Unity;

namespace EvneNo.Unity
{
    /// <summary>
    /// Unity container reset event args. See <see cref="UnityContainerProvider.Reset"/>
    /// </summary>
    public class UnityContainerResetEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnityContainerResetEventArgs"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public UnityContainerResetEventArgs(IUnityContainer container)
        {
            // Holds the new container created by UnityContainerProvider.Reset, so handlers can
            // register into it.
            Container = container;
        }

        /// <summary>
        /// Gets the container.
        /// </summary>
        public IUnityContainer Container { get; private set; }

    }
}
