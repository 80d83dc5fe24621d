namespace EvneNo.Ldap
{
  public enum LdapPathRootType
  {
    /// <summary>
    /// None is a path without a provider prefix, such as a DN.
    /// </summary>
    None,
    GC,
    Ldap
  }
}
