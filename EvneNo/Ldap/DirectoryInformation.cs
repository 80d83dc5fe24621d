using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Web.Security;
using EvneNo.Config;
using EvneNo.Security;
using SearchScope = System.DirectoryServices.SearchScope;

namespace EvneNo.Ldap
{
  /// <summary>
  /// The connection details of one forest, from its settings and its RootDSE, and the factory of the
  /// entries, searchers and connections used on it. The container entry stays bound while this lives,
  /// so the directory API reuses its connection for the entries created here.
  /// </summary>
  public class DirectoryInformation : IDisposable
  {
    private const string ActiveDirectoryOid = "1.2.840.113556.1.4.800";
    private const string AdamOid = "1.2.840.113556.1.4.1851";
    private const string FastConcurrentBindOid = "1.2.840.113556.1.4.1781";
    private const string AccountControlComputed = "msDS-User-Account-Control-Computed";
    private const string LockoutTime = "lockoutTime";
    private const string UserAccountControl = "userAccountControl";
    private const string AccountDisabled = "msDS-UserAccountDisabled";
    private const int AccountDisabledFlag = 0x2;
    private const int LockedOutFlag = 0x10;

    private readonly Forest forest;
    private DirectoryEntry container;

    public DirectoryInformation(Forest forest)
    {
      if (forest == null)
      {
        throw new ArgumentNullException(nameof(forest));
      }
      this.forest = forest;

      using (DirectoryEntry rootDse = CreateEntryRaw(GetADsPath("RootDSE", false)))
      {
        PropertyValueCollection capabilities = rootDse.Properties["supportedCapabilities"];
        DirectoryType = capabilities.Contains(ActiveDirectoryOid) ? DirectoryType.AD : capabilities.Contains(AdamOid) ? DirectoryType.Adam : DirectoryType.Unknown;
        // Concurrent binds are simple binds, so they are used only where the password goes over SSL.
        ConcurrentBindSupported = forest.ConnectionProtection == ActiveDirectoryConnectionProtection.Ssl && rootDse.Properties["supportedExtension"].Contains(FastConcurrentBindOid);
        string domainDN = rootDse.Properties["defaultNamingContext"].Value as string;
        ContainerDN = StringUtility.IsNullOrEmpty(forest.ContainerDN) ? domainDN : forest.ContainerDN;
        if (DirectoryType == DirectoryType.AD)
        {
          DomainName = ReadDomainName((string)rootDse.Properties["configurationNamingContext"].Value, domainDN);
        }
      }

      // Binding here makes a wrong server, account or container fail when the forest is set up.
      container = CreateEntryRaw(GetADsPath(null, false));
      container.RefreshCache(new[] { LdapHelper.ObjectGuidAttribute });
    }

    public DirectoryType DirectoryType { get; }

    /// <summary>
    /// The NetBIOS name of the domain, used for "DOMAIN\user" binds; null outside Active Directory.
    /// </summary>
    public string DomainName { get; }

    public string ContainerDN { get; }

    public bool ConcurrentBindSupported { get; }

    public ActiveDirectoryConnectionProtection ConnectionProtection
    {
      get { return forest.ConnectionProtection; }
    }

    public AuthenticationTypes AuthenticationTypes
    {
      get
      {
        switch (ConnectionProtection)
        {
          case ActiveDirectoryConnectionProtection.Ssl:
            return AuthenticationTypes.Secure | AuthenticationTypes.SecureSocketsLayer;
          case ActiveDirectoryConnectionProtection.SignAndSeal:
            return AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing;
          default:
            return AuthenticationTypes.Secure;
        }
      }
    }

    /// <summary>
    /// Null means the account the process runs under.
    /// </summary>
    public string GetUserName()
    {
      return forest.UserName;
    }

    public string GetPassword()
    {
      return forest.Password;
    }

    /// <summary>
    /// Gives "LDAP://server/dn"; a relative DN is put before the container DN, and a null DN stands
    /// for the container.
    /// </summary>
    public string GetADsPath(string dn, bool relative)
    {
      if (relative || dn == null)
      {
        dn = LdapHelper.JoinDNs(new[] { dn, ContainerDN });
      }
      return LdapHelper.LdapPrefix + "://" + forest.Server + (StringUtility.IsNullOrEmpty(dn) ? string.Empty : "/" + dn);
    }

    public DirectoryEntry CreateEntryRaw(string adsPath)
    {
      return new DirectoryEntry(adsPath, GetUserName(), GetPassword(), AuthenticationTypes);
    }

    /// <summary>
    /// A raw path is an ADs path used as it is; otherwise the path is a DN.
    /// </summary>
    public DirectoryEntry CreateEntry(string path, bool raw)
    {
      return CreateEntryRaw(raw ? path : GetADsPath(path, false));
    }

    /// <summary>
    /// The parts are joined before the container DN.
    /// </summary>
    public DirectoryEntry CreateEntry(IEnumerable<string> dnParts)
    {
      return CreateEntryRaw(GetADsPath(LdapHelper.JoinDNs(dnParts), true));
    }

    public DirectoryEntryHolder CreateEntryHolder(string path, bool raw)
    {
      return new DirectoryEntryHolder(() => CreateEntry(path, raw));
    }

    public DirectorySearcher CreateSearcher(DirectoryEntry entry)
    {
      var searcher = new DirectorySearcher(entry);
      int timeout = ConfigHelper.GetActiveDirectoryConfiguration().SearchTimeout;
      if (timeout > 0)
      {
        searcher.ServerTimeLimit = TimeSpan.FromSeconds(timeout);
      }
      return searcher;
    }

    /// <summary>
    /// Loads what CreateSystemUser reads.
    /// </summary>
    public void AddUserPropertiesToLoad(DirectorySearcher searcher)
    {
      searcher.PropertiesToLoad.Add(LdapHelper.ObjectGuidAttribute);
      searcher.PropertiesToLoad.Add(forest.UserNameAttr);
      if (!StringUtility.IsNullOrEmpty(forest.UserEmailAttr))
      {
        searcher.PropertiesToLoad.Add(forest.UserEmailAttr);
      }
      searcher.PropertiesToLoad.Add(AccountControlComputed);
      searcher.PropertiesToLoad.Add(LockoutTime);
      searcher.PropertiesToLoad.Add(DirectoryType == DirectoryType.AD ? UserAccountControl : AccountDisabled);
    }

    /// <summary>
    /// A result without a GUID or a user name gives null. A disabled or locked-out account is locked;
    /// lockoutTime counts only where the directory does not compute the lockout flag.
    /// </summary>
    public SystemUser CreateSystemUser(SearchResult result)
    {
      byte[] guid = PropertyManager.GetPropertyValue(result, LdapHelper.ObjectGuidAttribute) as byte[];
      string name = PropertyManager.GetPropertyValue(result, forest.UserNameAttr) as string;
      if (guid == null || guid.Length != 16 || StringUtility.IsNullOrEmpty(name))
      {
        return null;
      }

      int? computed = PropertyManager.GetPropertyValue(result, AccountControlComputed) as int?;
      bool locked = computed != null ? (computed & LockedOutFlag) != 0 : (PropertyManager.GetPropertyValue(result, LockoutTime) as long? ?? 0) != 0;
      bool disabled = DirectoryType == DirectoryType.AD
        ? ((PropertyManager.GetPropertyValue(result, UserAccountControl) as int? ?? 0) & AccountDisabledFlag) != 0
        : PropertyManager.GetPropertyValue(result, AccountDisabled) as bool? == true;
      return new SystemUser(new Guid(guid), name, locked || disabled)
      {
        Path = result.Path,
        Email = StringUtility.IsNullOrEmpty(forest.UserEmailAttr) ? null : PropertyManager.GetPropertyValue(result, forest.UserEmailAttr) as string
      };
    }

    /// <summary>
    /// Passwords of other than Windows accounts go by a simple bind where SSL protects them.
    /// </summary>
    public AuthType GetLdapAuthenticationTypes(ActiveDirectoryConnectionProtection protection, CredentialsType credentialsType)
    {
      return protection == ActiveDirectoryConnectionProtection.Ssl && credentialsType == CredentialsType.NonWindows ? AuthType.Basic : AuthType.Negotiate;
    }

    public LdapConnection CreateNewLdapConnection(AuthType authType)
    {
      var connection = new LdapConnection(new LdapDirectoryIdentifier(forest.Server), null, authType);
      connection.SessionOptions.ProtocolVersion = 3;
      if (ConnectionProtection == ActiveDirectoryConnectionProtection.Ssl)
      {
        connection.SessionOptions.SecureSocketLayer = true;
      }
      else if (ConnectionProtection == ActiveDirectoryConnectionProtection.SignAndSeal && authType == AuthType.Negotiate)
      {
        connection.SessionOptions.Signing = true;
        connection.SessionOptions.Sealing = true;
      }
      if (ConcurrentBindSupported && authType == AuthType.Basic)
      {
        connection.SessionOptions.FastConcurrentBind();
      }
      return connection;
    }

    /// <summary>
    /// "DOMAIN\user" is split into the user and the domain; other names are used as they are.
    /// </summary>
    public static NetworkCredential GetCredentialsWithDomain(NetworkCredential credentials)
    {
      int pos = credentials.UserName.IndexOf('\\');
      return pos < 0 ? credentials : new NetworkCredential(credentials.UserName.Substring(pos + 1), credentials.Password, credentials.UserName.Substring(0, pos));
    }

    public void Dispose()
    {
      if (container != null)
      {
        container.Dispose();
        container = null;
      }
    }

    private string ReadDomainName(string configurationDN, string domainDN)
    {
      using (DirectoryEntry partitions = CreateEntryRaw(GetADsPath("CN=Partitions," + configurationDN, false)))
      using (var searcher = new DirectorySearcher(partitions, "(&(objectCategory=crossRef)(nCName=" + ADSystemUsersServiceBase.GetEscapedFilterValue(domainDN) + "))", new[] { "nETBIOSName" }, SearchScope.OneLevel))
      {
        SearchResult result = searcher.FindOne();
        return result == null ? null : PropertyManager.GetPropertyValue(result, "nETBIOSName") as string;
      }
    }
  }
}
