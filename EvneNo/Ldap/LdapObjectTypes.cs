using System;

namespace EvneNo.Ldap
{
  /// <summary>
  /// Computer comes before Users, because computers carry the objectClass user as well and the first
  /// matching type wins.
  /// </summary>
  [Flags]
  public enum LdapObjectTypes
  {
    Unspecified = 0,
    DomainComponent = 1,
    Container = 2,
    OrganizationalUnit = 4,
    Computer = 8,
    Users = 16,
    Group = 32,
    Containers = DomainComponent | Container | OrganizationalUnit,
    All = Containers | Computer | Users | Group
  }
}
