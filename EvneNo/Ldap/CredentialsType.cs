namespace EvneNo.Ldap
{
  public enum CredentialsType
  {
    /// <summary>
    /// Tells whether Windows credentials are used.
    /// </summary>
    Windows,
    NonWindows
  }
}
