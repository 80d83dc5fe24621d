/*
 * Keeps each DirectoryEntry it creates from a search result or is handed, so that one Dispose call
 * releases them all and empties the list. Remove releases a single tracked entry early.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace EvneNo.Ldap
{
  public sealed class LdapEntriesCreator : IDisposable
  {
    #region IDisposable implementation

    private readonly List<DirectoryEntry> entries = new List<DirectoryEntry>();

    public DirectoryEntry NewEntry(SearchResult result)
    {
      if (result == null)
      {
        throw new ArgumentNullException(nameof(result));
      }
      DirectoryEntry ret = result.GetDirectoryEntry();

      this.entries.Add(ret);
      return ret;
    }

    public void Add(DirectoryEntry entry)
    {
      this.entries.Add(entry);
    }

    public void Dispose()
    {
      foreach (DirectoryEntry item in this.entries)
      {
        item.Dispose();
      }
      this.entries.Clear();
    }

    public void Remove(DirectoryEntry directoryEntry)
    {
      if (directoryEntry == null)
      {
        return;
      }

      // Only the first entry that equals the argument is disposed and dropped; an entry that is
      // not tracked is left undisposed.
      DirectoryEntry finded = this.entries.Find(m => m.Equals(directoryEntry));
      if (finded != null)
      {
        finded.Dispose();
        this.entries.Remove(finded);
      }
    }
    #endregion IDisposable implementation
  };
}
