using System;

namespace EvneNo.Unity
{
    /// <summary>Unity registration type detector base.</summary>
    public abstract class UnityRegistrationTypeDetector<T> : UnityRegistrationDetector
    {
        #region .ctor
        protected UnityRegistrationTypeDetector() : this(null)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UnityRegistrationTypeDetector{T}" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        protected UnityRegistrationTypeDetector(string name)
        {
            this.name = name;
        }

        readonly string name;
        #endregion

        #region Overriden
        protected override bool ExamineType(string nameToCheck, Type type)
        {
            // A null or empty name matches any registration of T. Otherwise the registration name
            // must match exactly, for example "main" but not "Main".
            return type == typeof(T) && (name.IsNullOrEmpty() || name == nameToCheck);
        }

        #endregion
    }
}
