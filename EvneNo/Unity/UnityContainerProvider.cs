using System;
using System.Runtime.CompilerServices;
using Unity;
namespace EvneNo.Unity
{
    /// <summary>Unity container helper to get singleton unity container.</summary>
    public static class UnityContainerProvider
    {
        /// <summary>Gets the instance.</summary>
        /// <value>The instance.</value>
        public static IUnityContainer Instance { get { return singleton; } }

        public static T Resolve<T>()
        {
            return singleton.Resolve<T>();
        }

        public static T TryResolve<T>()
        {
            return singleton.TryResolve<T>();
        }
        /// <summary>
        /// Reset replaces this field; references taken earlier through Instance still point to the
        /// old container.
        /// </summary>
        static IUnityContainer singleton = new UnityContainer();

        /// <summary>
        /// Occurs when container is reset, see <see cref="Reset"/>.
        /// </summary>
        public static event EventHandler<UnityContainerResetEventArgs> OnReset;

        /// <summary>
        /// Resets the container - useful for new unit tests runs, so previous test wont influence another tests.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Reset()
        {
            singleton = new UnityContainer();
            // Handlers receive the new container. UnityRegistrationDetector instances use this
            // event to attach themselves again.
            OnReset.Call(null, new UnityContainerResetEventArgs(singleton));
        }

        /// <summary>
        /// Tries to resolve typed object, if none was registered, returns default(T).
        /// </summary>
        /// <typeparam name="T">type to resolve</typeparam>
        /// <param name="container">The container to resolve from.</param>
        public static T TryResolve<T>(this IUnityContainer container)
        {
            return TryResolve(container, default(T));
        }

        /// <summary>
        /// Tries to resolve object of specified name, if none was registered, returns default(T).
        /// </summary>
        /// <typeparam name="T">type to resolve</typeparam>
        /// <param name="container">The container to resolve from.</param>
        /// <param name="name">object name.</param>
        public static T TryResolve<T>(this IUnityContainer container, string name)
        {
            return TryResolve(container, name, default(T));
        }

        /// <summary>
        /// Tries to resolve typed object, if none was registered, returns provided default value.
        /// </summary>
        /// <typeparam name="T">type to resolve</typeparam>
        /// <param name="container">The container to resolve from.</param>
        /// <param name="defaultValue">default value.</param>
        public static T TryResolve<T>(this IUnityContainer container, T defaultValue)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            // IsRegistered is checked first, so an unregistered type gives defaultValue instead of
            // letting Resolve build a concrete type or throw.
            return container.IsRegistered<T>() ? container.Resolve<T>() : defaultValue;
        }


        /// <summary>
        /// Tries to resolve object of specified name, if none was registered, returns provided default value.
        /// </summary>
        /// <typeparam name="T">type to resolve</typeparam>
        /// <param name="container">The container to resolve from.</param>
        /// <param name="name">object name.</param>
        /// <param name="defaultValue">default value.</param>
        public static T TryResolve<T>(this IUnityContainer container, string name, T defaultValue)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            // The name must match a registration exactly. A null name checks only the default,
            // unnamed registration.
            return container.IsRegistered<T>(name) ? container.Resolve<T>(name) : defaultValue;
        }

        /// <summary>
        /// Executes a registration action if cannot resolve object.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="registerAction">The register action.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="container"/> is <see langword="null"/>.
        /// or
        /// <paramref name="registerAction"/> is <see langword="null"/>.
        /// </exception>
        public static void ExecuteIfCannotResolve<T>(this IUnityContainer container, Action registerAction)
        {
            // A null name here checks only the default, unnamed registration.
            container.ExecuteIfCannotResolve<T>(null, registerAction);
        }

        /// <summary>
        /// Executes a registration action if cannot resolve object.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="name">The name.</param>
        /// <param name="registerAction">The register action.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="container" /> is <see langword="null" />.
        /// or
        /// <paramref name="registerAction" /> is <see langword="null" />.</exception>
        public static void ExecuteIfCannotResolve<T>(this IUnityContainer container, string name, Action registerAction)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            if (registerAction == null)
                throw new ArgumentNullException(nameof(registerAction));

            // registerAction runs only when nothing is registered under that name; whether it
            // actually registers T depends on the caller.
            if (!container.IsRegistered<T>(name))
                registerAction();
        }

        /// <summary>
        /// Resolves or register instance.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="createFunc">The create function.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="container"/> is <see langword="null"/>.
        /// or
        /// <paramref name="createFunc"/> is <see langword="null"/>.
        /// </exception>
        public static T ResolveOrRegisterInstance<T>(this IUnityContainer container, Func<T> createFunc) where T : class
        {
            return container.ResolveOrRegisterInstance(null, createFunc);
        }

        /// <summary>
        /// Resolves or register instance.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="name">The name.</param>
        /// <param name="createFunc">The create function.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="container"/> is <see langword="null"/>.
        /// or
        /// <paramref name="createFunc"/> is <see langword="null"/>.
        /// </exception>
        public static T ResolveOrRegisterInstance<T>(this IUnityContainer container, string name, Func<T> createFunc) where T : class
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            if (createFunc == null)
                throw new ArgumentNullException(nameof(createFunc));

            var result = container.TryResolve<T>(name);
            // A registered instance that is null also counts as missing, so createFunc runs and
            // its result replaces it.
            if (result == null)
            {
                result = createFunc();
                // The created instance is registered, so later calls with the same name return
                // this same object.
                container.RegisterInstance(name, result);
            }

            return result;
        }


    }
}
