using System.Runtime.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>
    /// A task that a policy hands to the client.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.example")]
    public class ClientTask
    {
    }
}
