/*
 * Pairs a Forest with the directory connection information used to reach it, and keeps a list of
 * such pairs that can be searched by server name or by an LDAP path. A pair counts as valid only
 * when its DirectoryInformation is non-null. CheckIfValid turns an invalid pair into an exception,
 * while GetPreparedUserPaths simply skips invalid pairs. ResolveOwner converts a search-result
 * attribute into a Guid and binds to the directory only as a last resort. DisposeAll releases each
 * stored DirectoryInformation and empties the list.
 */
using System;
using System.DirectoryServices;
using System.Linq;

namespace EvneNo.Ldap
{
  public class ForestInfo
  {
    public ForestInfo(Forest forest, DirectoryInformation directoryInfo)
    {
      if (forest == null)
      {
        throw new ArgumentNullException("forest");
      }

      Forest = forest;
      // directoryInfo may be null; IsValid reports that case rather than the constructor rejecting
      // it.
      DirectoryInfo = directoryInfo;
    }

    public Forest Forest { get; }
    public DirectoryInformation DirectoryInfo { get; }

    public bool IsValid
    {
      get
      {
        return DirectoryInfo != null;
      }
    }

    public void CheckIfValid()
    {
      if (!IsValid)
      {
        throw new ApplicationException("The forest info is invalid.");
      }
    }

    public override string ToString()
    {
      string validPrefix = this.IsValid ? string.Empty : "[Invalid] ";
      return string.Format("{0}Forest: {1}", validPrefix, this.Forest?.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Tries three forms in turn. A 16-byte binary value becomes the Guid directly, and a string
    /// that parses as a Guid is returned as such. Any other string is taken as a path, bound
    /// through DirectoryInfo, and the bound entry's Guid is returned. Each failure, including an
    /// exception while binding, yields null.
    /// </summary>
    public Guid? ResolveOwner(SearchResult result, string attribute)
    {
      if (result == null)
      {
        throw new ArgumentNullException(nameof(result));
      }
      if (StringUtility.IsNullOrEmpty(attribute))
      {
        return null;
      }

      object attrValue = PropertyManager.GetPropertyValue(result, attribute);
      if (attrValue == null)
      {
        return null;
      }

      byte[] rawBytes;
      string rawPath;
      Guid parsedGuid;

      rawBytes = attrValue as byte[];
      if (rawBytes != null)
      {
        if (rawBytes.Length == 16)
        {
          return new Guid(rawBytes);
        }
        // A byte array of any other length, such as 20 bytes, returns null without trying the
        // string forms.
        return null;
      }

      rawPath = attrValue as string;
      if (StringUtility.IsNullOrEmpty(rawPath))
      {
        return null;
      }

      if (Guid.TryParse(rawPath, out parsedGuid))
      {
        return parsedGuid;
      }

      try
      {
        using (DirectoryEntry attrEntry = this.DirectoryInfo.CreateEntryRaw(this.DirectoryInfo.GetADsPath(rawPath, false)))
        {
          return attrEntry.Guid;
        }
      }
      catch
      {
      }

      return null;
    }
  };

  public class ForestInfoCollection : System.Collections.Generic.List<ForestInfo>
  {
    public ForestInfoCollection()
    {
    }

    public ForestInfoCollection(System.Collections.Generic.IEnumerable<ForestInfo> collection) : base(collection)
    {
    }

    public ForestInfo Find(string serverName)
    {
      return this.FirstOrDefault(f => f.Forest.AreServersEqual(serverName));
    }

    public ForestInfo Find(Forest forest)
    {
      if (forest == null)
      {
        throw new ArgumentNullException("forest");
      }
      return this.FirstOrDefault(f => f.Forest.AreServersEqual(forest));
    }

    public ForestInfo FindForPath(NameStringValuePair serverAndPath, out bool isPathAbsolute)
    {
      if (serverAndPath == null)
      {
        throw new ArgumentNullException(nameof(serverAndPath));
      }

      ForestInfo forest = this.Find(serverAndPath.Name);
      string path = serverAndPath.Value;
      // This is computed before the early return, so the out value is set on every path out of the
      // method.
      isPathAbsolute = !StringUtility.IsNullOrEmpty(path) && LdapHelper.GetPathRootType(path) != LdapPathRootType.None;
      if (forest != null)
      {
        return forest;
      }
      if (isPathAbsolute)
      {
        string serverName = LdapHelper.GetServerPart(path);
        forest = this.FirstOrDefault(f => f.Forest.AreServersEqual(serverName));
      }
      if (forest == null && this.Count == 1)
      {
        forest = this[0];
      }

      return forest;
    }

    public System.Collections.Generic.List<ForestUserPaths> GetPreparedUserPaths()
    {
      System.Collections.Generic.List<ForestUserPaths> ret = new System.Collections.Generic.List<ForestUserPaths>();
      foreach (ForestInfo info in this.Where(i => i.IsValid))
      {
        ret.Add(new ForestUserPaths(info.Forest, info.Forest.GetSplitUsersPaths(info.DirectoryInfo)));
      }

      return ret;
    }

    internal void DisposeAll()
    {
      foreach (ForestInfo item in this)
      {
        // Entries whose DirectoryInfo is null are skipped. After Clear the collection must be
        // refilled before it is used again.
        item.DirectoryInfo?.Dispose();
      }
      this.Clear();
    }
  };


  public class ForestUserPaths
  {
    public ForestUserPaths(Forest forest, System.Collections.Generic.List<UserPathInfo> splitPaths)
    {
      if (forest == null)
      {
        throw new ArgumentNullException("forest");
      }
      Forest = forest;
      SplitPaths = splitPaths;
    }

    public Forest Forest
    {
      get;
      private set;
    }
    public System.Collections.Generic.List<UserPathInfo> SplitPaths
    {
      get;
      private set;
    }
  };
}
