namespace EvneNo.Ldap
{
  public enum DirectoryType
  {
    /// <summary>
    /// Unknown covers directories that were not recognized.
    /// </summary>
    AD,
    Adam,
    Unknown
  }
}
