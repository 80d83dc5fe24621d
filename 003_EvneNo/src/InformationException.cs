using System;

namespace EvneNo {
    /// <summary>
    /// An error whose message is meant for the user as it is.
    /// </summary>
    [Serializable]
    public class InformationException: Exception {
        public InformationException(string message): base(message) {}
    }
}
