/*
 * Two credential kinds: Windows (0) and NonWindows (1).
 */
namespace EvneNo.Ldap
{
  public enum CredentialsType
  {
    Windows,
    NonWindows
  }
}
