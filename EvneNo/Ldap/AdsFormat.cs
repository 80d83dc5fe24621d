/*
 * Numbers eleven directory path formats from 1 (Windows) to 11 (Leaf).
 */
namespace EvneNo.Ldap
{
  public enum AdsFormat
  {
    Windows = 1,
    WindowsNoServer = 2,
    WindowsDN = 3,
    WindowsParent = 4,
    X500 = 5,
    X500NoServer = 6,
    X500DN = 7,
    X500Parent = 8,
    Server = 9,
    Provider = 10,
    Leaf = 11
  }
}
