namespace EvneNo.Ldap
{
  public enum AdsPathSetType
  {
    /// <summary>
    /// Values are passed to the directory API as-is; don't renumber.
    /// </summary>
    Full = 1,
    Provider = 2,
    Server = 3,
    DN = 4
  }
}
