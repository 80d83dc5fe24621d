using EvneNo.Unity;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace EvneNo.Config
{
    /// <summary>
    /// Detects registrations of the "Common" configuration source.
    /// </summary>
    public abstract class CommonConfigRegistrationDetector : UnityRegistrationTypeDetector<IConfigurationSource>
    {
        protected CommonConfigRegistrationDetector() : base(ConfigHelper.CommonConfigRegistryName)
        {
        }
    }
}
