using System;
using System.Runtime.Serialization;

namespace EvneNo {
    /// <summary>
    /// An error whose message is meant for the user as it is.
    /// </summary>
    [Serializable]
    public class InformationException: Exception {
        public InformationException(string message): base(message) {}
        protected InformationException(SerializationInfo info, StreamingContext context): base(info, context) {}
    }
}
