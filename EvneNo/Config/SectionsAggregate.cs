using EvneNo.Unity;
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Config
{
  public class SectionsAggregate : SectionsHolder, ISectionsAggregate
  {
    private readonly Guid? userId;

    /// <summary>
    /// A null userId marks the shared, non-user aggregate, and only that instance clears itself
    /// when the repository raises Reset.
    /// </summary>
    public SectionsAggregate(Guid? userId = null, SettingsRepository repository = null)
    {
      this.userId = userId;

      Repository = repository ?? UnityContainerProvider.TryResolve<SettingsRepository>();
      if (this.userId == null && Repository != null)
      {
        // Clearing drops loaded values so the next read goes back to the repository.
        Repository.Reset += p => Clear();
      }
    }

    protected void Initialize()
    {
      InitializeSections(userId);
    }

    public SettingsRepository Repository { get; }

    public void Clear()
    {
      sections.ForEach(s => s.Clear());
    }

    public bool? Save()
    {
      // Saves every section in one repository call; the nullable result is passed through
      // unchanged, and is null when no repository is registered.
      return Repository?.Save(sections);
    }
  }
}
