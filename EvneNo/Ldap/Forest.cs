/*
 * Holds the settings of one directory forest as change-notifying properties, and each setter goes
 * through ChangeProperty so listeners hear only real changes. A reflected list of every public
 * writable property drives both Clone and Equals, so each such property takes part in copying and
 * comparison. The class compares server hosts without port or case. It splits the ';'-separated
 * user paths and binds each one through a DirectoryInformation to find the groups among them. It
 * also builds the ForestInfo, whose DirectoryInformation connects as it is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Security;

namespace EvneNo.Ldap
{
  /// <summary>
  /// A configured forest: the server (with an optional ":port"), the account and the protection used
  /// to connect, the container, the user paths (separated by ';') and the names of the attributes
  /// read from the directory. Two forests are equal when all their settings are.
  /// </summary>
  public class Forest : NotifyPropertyChanged
  {
    /// <summary>
    /// Every public writable property, gathered once by reflection. Clone copies exactly these and
    /// Equals compares exactly these, so Name, Active and Password count toward equality as much as
    /// Server does.
    /// </summary>
    private static readonly PropertyInfo[] settings = typeof(Forest).GetProperties().Where(p => p.CanWrite).ToArray();

    private string name;
    private string server;
    private bool active = true;
    private string userName;
    private string password;
    private ActiveDirectoryConnectionProtection connectionProtection;
    private string containerDN;
    private string usersPaths;
    private string userNameAttr = LdapHelper.UserPrincipalName;
    private string userEmailAttr = "mail";
    private string dcNameAttr = "dc";
    private string cnNameAttr = "cn";
    private string ouNameAttr = "ou";
    private string computerNameAttr = "cn";
    private string groupNameAttr = "cn";
    private string computerEmailAttr;
    private string computerOwnerAttribute = "managedBy";
    private string computersRdn = "CN=Computers";

    public string Name { get { return name; } set { ChangeProperty(nameof(Name), ref name, value); } }
    public string Server { get { return server; } set { ChangeProperty(nameof(Server), ref server, value); } }
    public bool Active { get { return active; } set { ChangeProperty(nameof(Active), ref active, value); } }
    public string UserName { get { return userName; } set { ChangeProperty(nameof(UserName), ref userName, value); } }
    public string Password { get { return password; } set { ChangeProperty(nameof(Password), ref password, value); } }
    public ActiveDirectoryConnectionProtection ConnectionProtection { get { return connectionProtection; } set { ChangeProperty(nameof(ConnectionProtection), ref connectionProtection, value); } }
    /// <summary>
    /// The DN that paths are relative to; empty means the server's default naming context.
    /// </summary>
    public string ContainerDN { get { return containerDN; } set { ChangeProperty(nameof(ContainerDN), ref containerDN, value); } }
    public string UsersPaths { get { return usersPaths; } set { ChangeProperty(nameof(UsersPaths), ref usersPaths, value); } }
    public string UserNameAttr { get { return userNameAttr; } set { ChangeProperty(nameof(UserNameAttr), ref userNameAttr, value); } }
    public string UserEmailAttr { get { return userEmailAttr; } set { ChangeProperty(nameof(UserEmailAttr), ref userEmailAttr, value); } }
    public string DCNameAttr { get { return dcNameAttr; } set { ChangeProperty(nameof(DCNameAttr), ref dcNameAttr, value); } }
    public string CNNameAttr { get { return cnNameAttr; } set { ChangeProperty(nameof(CNNameAttr), ref cnNameAttr, value); } }
    public string OUNameAttr { get { return ouNameAttr; } set { ChangeProperty(nameof(OUNameAttr), ref ouNameAttr, value); } }
    public string ComputerNameAttr { get { return computerNameAttr; } set { ChangeProperty(nameof(ComputerNameAttr), ref computerNameAttr, value); } }
    public string GroupNameAttr { get { return groupNameAttr; } set { ChangeProperty(nameof(GroupNameAttr), ref groupNameAttr, value); } }
    public string ComputerEmailAttr { get { return computerEmailAttr; } set { ChangeProperty(nameof(ComputerEmailAttr), ref computerEmailAttr, value); } }
    public string ComputerOwnerAttribute { get { return computerOwnerAttribute; } set { ChangeProperty(nameof(ComputerOwnerAttribute), ref computerOwnerAttribute, value); } }
    public string ComputersRdn { get { return computersRdn; } set { ChangeProperty(nameof(ComputersRdn), ref computersRdn, value); } }

    /// <summary>
    /// Host names are compared without their ports and case, so "DC1:636" matches "dc1".
    /// </summary>
    public bool AreServersEqual(string otherServer)
    {
      return string.Equals(GetHost(Server), GetHost(otherServer), StringComparison.OrdinalIgnoreCase);
    }

    public bool AreServersEqual(Forest other)
    {
      // Reads other.Server directly, so a null forest throws here.
      return AreServersEqual(other.Server);
    }

    /// <summary>
    /// Each user path is split for matching; a path that names a group carries the group's GUID,
    /// so its members count as users.
    /// </summary>
    public List<UserPathInfo> GetSplitUsersPaths(DirectoryInformation info)
    {
      var ret = new List<UserPathInfo>();
      // A null setting counts as empty, blanks around each path are trimmed, and empty segments
      // are dropped, so "OU=A,DC=x; ;OU=B" gives two paths.
      foreach (string path in (UsersPaths ?? string.Empty).Split(';').Select(p => p.Trim()).Where(p => p.Length > 0))
      {
        var item = new UserPathInfo(path, LdapHelper.SplitLdapPath(path));
        // The path is used as a full DN on the forest's server and bound with the forest's
        // account. Each entry is disposed before the next path is read.
        using (var entry = info.CreateEntry(path, false))
        {
          if (LdapHelper.IsGroup(entry))
          {
            // Only group paths get a GroupId; other paths leave it unset.
            item.GroupId = entry.Guid;
          }
        }
        ret.Add(item);
      }
      return ret;
    }

    public ForestInfo CreateForestInfo()
    {
      // The DirectoryInformation constructor reads RootDSE and binds the container, so a wrong
      // server, account or container fails here rather than at first use.
      return new ForestInfo(this, new DirectoryInformation(this));
    }

    public Forest Clone()
    {
      // Values go through the setters of a fresh forest, so its defaults are overwritten. Strings
      // are shared, since they are immutable.
      var ret = new Forest();
      foreach (PropertyInfo setting in settings)
      {
        setting.SetValue(ret, setting.GetValue(this));
      }
      return ret;
    }

    public override bool Equals(object obj)
    {
      var other = obj as Forest;
      // The static object.Equals used for each value treats two nulls as equal and otherwise calls
      // the value's own Equals.
      return other != null && settings.All(s => Equals(s.GetValue(this), s.GetValue(other)));
    }

    public override int GetHashCode()
    {
      // Only Server feeds the hash. Forests that are Equal have the same Server string, so they
      // hash alike, while forests that differ elsewhere simply collide.
      return (Server ?? string.Empty).GetHashCode();
    }

    public override string ToString()
    {
      // Falls back to the server when no name is set.
      return Name ?? Server;
    }

    private static string GetHost(string serverName)
    {
      // Keeps the text before the first ':', so "dc1:636" gives "dc1". A null server stays null,
      // and two null servers compare as equal in AreServersEqual.
      return serverName?.Split(':')[0];
    }
  }
}
