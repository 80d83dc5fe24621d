/*
 * Kinds of directory object that a member listing can return.
 */
namespace EvneNo.Ldap
{
  public enum ListMemberResultType
  {
    User,
    Computer,
    Group
  }
}
