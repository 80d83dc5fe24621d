namespace EvneNo.ClientSettings.Core
  {
  /// <summary>
  /// An enumeration of the current rule types (allow/deny).
  /// </summary>
  public enum RuleType
    {
    /// <summary>
    /// Allow
    /// </summary>
    Allow,

    /// <summary>
    /// Deny
    /// </summary>
    Deny,
    }
  }
