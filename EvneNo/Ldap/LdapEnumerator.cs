/*
 * Lists directory objects of the requested kinds below an entry and turns each hit into an
 * LdapObject carrying a name, Guid, type and a path relative to the enumerator's root. Each
 * concrete object kind has a cached LdapTypeInfo that supplies its LDAP filter and the attributes
 * to load. EnumerateEntries either runs one search with a combined filter or, for a group entry,
 * walks its members through LdapHelper. Both routes pass every result through the same callback,
 * which filters and converts it. Construction fixes the forest and the root path.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;

namespace EvneNo.Ldap
{
  public class LdapEnumerator
  {
    /// <summary>
    /// Describes one concrete object kind: the objectClass values that identify it, an optional
    /// objectCategory that narrows the search, and which of the forest's configured attributes
    /// holds its name.
    /// </summary>
    private class LdapTypeInfo
    {
      private readonly List<string> classes;
      private readonly string category;

      public LdapTypeInfo(LdapObjectTypes type)
      {
        this.Type = type;
        classes = new List<string>();
        switch (type)
        {
          case LdapObjectTypes.DomainComponent:
            classes.Add("domainDNS");
            classes.Add("domain");
            classes.Add("builtinDomain");
            break;
          case LdapObjectTypes.Container:
            classes.Add("container");
            break;
          case LdapObjectTypes.OrganizationalUnit:
            classes.Add("organizationalUnit");
            break;
          case LdapObjectTypes.Computer:
            classes.Add("computer");
            this.category = "Computer";
            break;
          case LdapObjectTypes.Users:
            classes.Add("user");
            this.category = "person";
            break;
          case LdapObjectTypes.Group:
            classes.Add("group");
            this.category = "Group";
            break;
          default:
            throw new ArgumentOutOfRangeException("type");
        }
      }

      public LdapObjectTypes Type { get; }

      /// <summary>
      /// For Computer, the single class gives (objectClass=computer), which is then combined with
      /// (objectCategory=Computer) into (&amp;(objectClass=computer)(objectCategory=Computer)).
      /// DomainComponent has no category, so it returns the OR of its three objectClass terms.
      /// </summary>
      public string GetFilter()
      {
        var ret = LdapEnumerator.CreateFilter(classes.Select(c => new NameStringValuePair("objectClass", c)).ToList(), false);
        if (StringUtility.IsNullOrEmpty(this.category))
        {
          return ret;
        }

        List<string> components = new List<string>()
        {
          ret
        };
        components.AddRange(LdapEnumerator.JoinFilterComponents(new NameStringValuePair[]
        {
          new NameStringValuePair(LdapEnumerator.ObjectCategoryAttribute, this.category)
        }));
        return LdapEnumerator.CreateFilter(components, true);
      }

      /// <summary>
      /// Computers also load the forest's e-mail and owner attributes; the caller removes empty
      /// attribute names.
      /// </summary>
      public IEnumerable<string> GetExtraAttributes(Forest forest)
      {
        yield return this.GetNameAttribute(forest);
        if (this.Type == LdapObjectTypes.Computer)
        {
          yield return forest.ComputerEmailAttr;
          yield return forest.ComputerOwnerAttribute;
        }
      }

      public string GetNameAttribute(Forest forest)
      {
        switch (this.Type)
        {
          case LdapObjectTypes.DomainComponent:
            return forest.DCNameAttr;
          case LdapObjectTypes.Container:
            return forest.CNNameAttr;
          case LdapObjectTypes.OrganizationalUnit:
            return forest.OUNameAttr;
          case LdapObjectTypes.Computer:
            return forest.ComputerNameAttr;
          case LdapObjectTypes.Users:
            return forest.UserNameAttr;
          case LdapObjectTypes.Group:
            return forest.GroupNameAttr;
          default:
            throw new ApplicationException();
        }
      }

      public bool IsMatchingClass(ResultPropertyValueCollection objectClass)
      {
        return this.classes.Any(objectClass.Contains);
      }
    };

    private const string ObjectCategoryAttribute = "objectCategory";
    /// <summary>
    /// Built once per process and keyed by every concrete kind that GetLdapTypes returns.
    /// </summary>
    private static readonly Dictionary<LdapObjectTypes, LdapTypeInfo> ldapInfos = LdapEnumerator.GetLdapTypes().ToDictionary(e => e, e => new LdapTypeInfo(e));
    private string rootPath;
    private string relativeRoot;
    private ForestInfo forestInfo;

    /// <summary>
    /// Drops Unspecified, Containers and All, for which LdapTypeInfo has no case. Any other enum
    /// value gets a dictionary entry, so a new value without a constructor case would make the
    /// static initializer throw.
    /// </summary>
    private static IEnumerable<LdapObjectTypes> GetLdapTypes()
    {
      return EnumUtility.GetValues<LdapObjectTypes>()
        .Where(e =>
        {
          switch (e)
          {
            case LdapObjectTypes.Unspecified:
            case LdapObjectTypes.Containers:
            case LdapObjectTypes.All:
              return false;
            default:
              return true;
          }
        });
    }

    public static string CreateFilter(IEnumerable<NameStringValuePair> components, bool and)
    {
      return LdapEnumerator.CreateFilter(LdapEnumerator.JoinFilterComponents(components).ToList(), and);
    }

    /// <summary>
    /// Null or empty input gives an empty string, and a single component is returned unwrapped. Two
    /// or more are wrapped as (&amp;...) or (|...); for example, [(a=1),(b=2)] with and=false gives
    /// (|(a=1)(b=2)).
    /// </summary>
    public static string CreateFilter(List<string> components, bool and)
    {
      if (components == null)
      {
        return string.Empty;
      }

      int count = components.Count;
      if (count == 0)
      {
        return string.Empty;
      }
      if (count == 1)
      {
        return components.First();
      }

      StringBuilder filtersBuilder = new StringBuilder();
      filtersBuilder.Append("(");
      filtersBuilder.Append(and ? "&" : "|");
      components.Join(string.Empty, filtersBuilder);
      filtersBuilder.Append(")");
      return filtersBuilder.ToString();
    }

    public static IEnumerable<string> JoinFilterComponents(IEnumerable<NameStringValuePair> pairs)
    {
      return pairs.Select(pair => string.Format("({0}={1})", pair.Name, pair.Value));
    }

    public LdapEnumerator(ForestInfo forestInfo, bool useComputersRoot)
    {
      if (forestInfo == null)
      {
        throw new ArgumentNullException("forestInfo");
      }
      // useComputersRoot places the root at the forest's ComputersRdn below the container;
      // otherwise the container DN itself is the root.
      this.Initialize(forestInfo, useComputersRoot ? forestInfo.Forest.ComputersRdn : null);
    }

    public LdapEnumerator(ForestInfo forestInfo, string relativeRoot)
    {
      this.Initialize(forestInfo, relativeRoot);
    }

    private void Initialize(ForestInfo adForestInfo, string relative)
    {
      if (adForestInfo == null)
      {
        throw new ArgumentNullException("adForestInfo");
      }
      adForestInfo.CheckIfValid();
      this.forestInfo = adForestInfo;
      this.relativeRoot = relative;
      DirectoryInformation info = adForestInfo.DirectoryInfo;
      // rootPath is the absolute path later used to make each result's path relative. The relative
      // part is joined in front of ContainerDN.
      this.rootPath = info.GetADsPath(LdapHelper.JoinDNs(new string[]
      {
        this.relativeRoot,
        info.ContainerDN
      }), false);
    }

    public List<LdapObject> EnumerateEntries(DirectoryEntry entry, LdapObjectTypes type, SearchScope searchScope, Func<string, string> updateFilter = null, IEventLogger logScope = null)
    {
      if (entry == null)
      {
        throw new ArgumentNullException(nameof(entry));
      }
      List<LdapObject> ret = new List<LdapObject>();
      try
      {
        // type is a flag set, so Users|Group selects both kinds. The order here also decides which
        // kind wins when a result's classes match more than one.
        var infos = GetLdapTypes().Where(t => type.HasFlag(t)).Select(t => ldapInfos[t]).ToList();


        // Converts one result and appends it to ret. A result is skipped without notice if it
        // lacks objectClass, matches no requested kind, or has an empty name when its kind has a
        // name attribute.
        Action<SearchResult> onFound = (result) =>
        {
          ResultPropertyValueCollection classAttr = PropertyManager.GetPropertyValues(result, "objectClass");
          if (classAttr == null)
          {
            return;
          }
          LdapEnumerator.LdapTypeInfo info = infos.FirstOrDefault(i => i.IsMatchingClass(classAttr));
          if (info == null)
          {
            return;
          }

          LdapObject target = new LdapObject();
          string nameAttribute = info.GetNameAttribute(forestInfo.Forest);
          if (!StringUtility.IsNullOrEmpty(nameAttribute))
          {
            string nameValue = PropertyManager.GetPropertyValue(result, nameAttribute) as string;
            if (StringUtility.IsNullOrEmpty(nameValue))
            {
              return;
            }

            target.Name = nameValue;
          }
          // In the search branch, objectGUID is always among the loaded attributes, and it is read
          // as a byte array.
          target.Id = new Guid((byte[])PropertyManager.GetPropertyValue(result, "objectGUID", true));
          target.Type = info.Type;
          target.Path = LdapHelper.GetRelativePathFromAbsolutePaths(this.rootPath, result.Path);
          target.Result = result;
          ret.Add(target);
        };

        // A group entry is enumerated through its membership rather than by searching beneath it,
        // and only when member kinds are requested. Any other request uses the directory search
        // below.
        if (LdapHelper.IsGroup(entry) && (type.HasFlag(LdapObjectTypes.Group) || type.HasFlag(LdapObjectTypes.Users) || type.HasFlag(LdapObjectTypes.Computer)))
        {
          Queue<string> queue = new Queue<string>();
          queue.Enqueue(LdapHelper.TrimHost(entry.Path));
          HashSet<string> visited = new HashSet<string>(queue, StringComparer.OrdinalIgnoreCase);
          // Breadth-first walk over nested groups; only a subtree scope follows member groups.
          // Each group is queued once, so cyclic nesting ends.
          while (queue.Count > 0)
          {
            string path = queue.Dequeue();
            // User and computer results share one callback argument and groups use the other; a
            // kind that was not requested gets null.
            IEnumerable<ListMemberResult> results = LdapHelper.ListMembers(forestInfo, path, new DummyThreadedProcessor(), logScope, type.HasFlag(LdapObjectTypes.Users), type.HasFlag(LdapObjectTypes.Computer), (type.HasFlag(LdapObjectTypes.Users) || type.HasFlag(LdapObjectTypes.Computer)) ? onFound : null, type.HasFlag(LdapObjectTypes.Group) ? onFound : null, searchScope);
            if (searchScope == SearchScope.Subtree)
            {
              foreach (ListMemberResult item in results.Where(m => m.IsGroup && visited.Add(m.Path)))
              {
                queue.Enqueue(item.Path);
              }
            }
          }
        }
        else
        {
          // The kinds' filters are ORed, so a result matches if it is any requested kind;
          // updateFilter may rewrite the whole string.
          string filter = LdapEnumerator.CreateFilter(infos.Select(i => i.GetFilter()).ToList(), false);
          if (updateFilter != null)
          {
            filter = updateFilter(filter);
          }

          List<string> attributes = new List<string>
          {
            "objectClass",
            "objectGUID"
          };
          attributes.AddRange(infos.SelectMany(i => i.GetExtraAttributes(this.forestInfo.Forest)).Where(attribute => !StringUtility.IsNullOrEmpty(attribute)));
          // PageSize turns on paged searching, so large result sets arrive in pages of 512
          // entries. CacheResults set to false keeps results from being held on the client, and
          // the collection is disposed after the loop.
          using (var searcher = new DirectorySearcher(entry, filter, attributes.Distinct().ToArray(), searchScope)
          {
            PageSize = 512,
            CacheResults = false
          })
          using (SearchResultCollection all = searcher.FindAll())
          {
            foreach (SearchResult result in all)
            {
              onFound(result);
            }
          }
        }
      }
      catch (DirectoryServicesCOMException ex)
      {
        // If this call returns instead of throwing, the method returns the objects collected
        // before the error.
        LdapHelper.ProcessDirectoryServicesException(ex);
      }
      return ret;
    }

    private List<LdapObject> LoadActiveDirectory(DirectoryEntry entry, LdapObjectTypes types)
    {
      return this.EnumerateEntries(entry, types, SearchScope.OneLevel).ToList();
    }

    public List<LdapObject> LoadActiveDirectory(string path, LdapObjectTypes types)
    {
      // The caller's path is passed to CreateEntry together with relativeRoot, which may be null.
      return this.LoadActiveDirectory(new string[]
      {
        path,
        this.relativeRoot
      }, types);
    }

    public List<LdapObject> LoadActiveDirectory(IEnumerable<string> paths, LdapObjectTypes types)
    {
      List<LdapObject> ret = null;
      // The entry is created and disposed inside the callback; ret stays null if the callback is
      // not run.
      LdapHelper.ExecuteInContext(forests =>
      {
        using (DirectoryEntry entry = this.forestInfo.DirectoryInfo.CreateEntry(paths))
        {
          ret = LoadActiveDirectory(entry, types);
        }
      });
      return ret;
    }
  }
}
