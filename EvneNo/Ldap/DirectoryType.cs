/*
 * Directory kinds AD, Adam and Unknown, valued 0 to 2.
 */
namespace EvneNo.Ldap
{
  public enum DirectoryType
  {
    AD,
    Adam,
    Unknown
  }
}
