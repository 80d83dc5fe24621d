namespace EvneNo.ClientSettings.Core
{
  /// <summary>
  /// Policy Attachment Types Enumeration.
  /// </summary>
  /// <remarks>
  /// When adding a new enum make sure the order is at the end of the enum because the db uses the enums numeric value as it's keys.
  /// </remarks>
  [GenerateTypeScript("PoliciesClassesAuto", "Policies")]
  public enum PolicyAttachmentType
  {
    /// <summary>
    /// Values start at 1 and are stored as database keys, so add new members only at the end and
    /// never reorder; IgnoredHashes is 1 and ResetProfilePassword is 24.
    /// </summary>
    IgnoredHashes = 1,
    IgnoredMatches,
    IgnoredLocations,
    Databases,
    RemoteComputers,
    WebSites,
    SharePointSites,
    CustomFolders,
    OnlyFind,
    ExchangeServers,
    FileHashes,
    CloudStorage,
    LocationsActions,
    MatchesActions,
    CheckLocations,
    /// <summary>
    /// The display text with true differs from the member name; only these members carry one.
    /// </summary>
    [EnumDisplay("Windows Client Updates", true)]
    WindowsInstaller,
    [EnumDisplay("Mac Client Updates", true)]
    MacInstaller,
    [EnumDisplay("Linux Client Updates", true)]
    LinuxInstaller,
    [EnumDisplay("AnyFind Definition Updates", true)]
    AnyFind,
    [EnumDisplay("License Updates", true)]
    Licenses,
    MatchActionsReasons,
    WorkflowClassifications,
    WorkflowRules,
    ResetProfilePassword
  }
}
