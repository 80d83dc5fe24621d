/*
 * Watches registrations in the shared Unity container and reacts to the ones a subclass cares
 * about. Subclasses decide through ExamineType whether a registration matches, and OnRegistration
 * runs on each match. The constructor attaches the detector to the current shared container. After
 * each reset it attaches to the new container as well.
 */
using System;
using Unity;
using Unity.Extension;
using Unity.Events;

namespace EvneNo.Unity
{
    /// <summary>Unity registration detector base.</summary>
    public abstract class UnityRegistrationDetector : UnityContainerExtension
    {
        #region Virtual
        protected abstract bool ExamineType(string nameToCheck, Type type);

        /// <summary>
        /// called when examine type returns true, do action for this registration type
        /// </summary>
        protected abstract void OnRegistration();

        #endregion

        #region .ctor
        protected UnityRegistrationDetector()
        {
            UnityContainerProvider.Instance.AddExtension(this);
            // The new container starts empty, so OnRegistration runs after every reset without
            // waiting for a matching registration.
            UnityContainerProvider.OnReset += (sender, e) =>
            {
                UnityContainerProvider.Instance.AddExtension(this);
                OnRegistration();
            };
        }
        #endregion

        #region Not Override

        protected override void Initialize()
        {
            // Type registrations report TypeFrom and instance registrations report RegisteredType,
            // and both are routed through Examine.
            Context.Registering += Registering;
            Context.RegisteringInstance += RegisteringInstance;
        }

        /// <summary>resets this instance.</summary>
        public override void Remove()
        {
            Context.Registering -= Registering;
            Context.RegisteringInstance -= RegisteringInstance;
        }

        void Registering(object sender, RegisterEventArgs e)
        {
            Examine(e.Name, e.TypeFrom);
        }

        void RegisteringInstance(object sender, RegisterInstanceEventArgs e)
        {
            Examine(e.Name, e.RegisteredType);
        }

        /// <summary>
        /// Runs during each registration call, so OnRegistration fires once per matching
        /// registration, including repeated ones.
        /// </summary>
        void Examine(string nameToCheck, Type type)
        {
            if (ExamineType(nameToCheck, type))
                OnRegistration();
        }
        #endregion
    }
}
