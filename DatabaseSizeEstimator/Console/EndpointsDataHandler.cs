namespace EvneNo.Console.Endpoints
{
    using System.Collections.Generic;

    /// <summary>
    /// What was done to a match, as stored in MatchDataHistory.ActionType.
    /// </summary>
    public enum MatchActionType
    {
        None = 0,
        Ignore = 1,
        Encrypt = 2,
        Quarantine = 3,
        Shred = 4,
        Redact = 5,
    }

    public static class EndpointsDataHandler
    {
        /// <summary>
        /// The actions after which a location no longer holds its matches.
        /// </summary>
        public static IEnumerable<MatchActionType> GetProtectedActions()
        {
            return new[] { MatchActionType.Encrypt, MatchActionType.Quarantine, MatchActionType.Shred, MatchActionType.Redact };
        }
    }
}
