/*
 * Four path set types, numbered 1 (Full) to 4 (DN).
 */
namespace EvneNo.Ldap
{
  public enum AdsPathSetType
  {
    Full = 1,
    Provider = 2,
    Server = 3,
    DN = 4
  }
}
