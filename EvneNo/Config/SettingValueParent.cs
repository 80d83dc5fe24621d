/*
 * Owns settings and nested sections found by reflection on the subclass's public properties, and
 * names them with dotted paths. Discovery runs once: at Initialize, or lazily on the first read of
 * Settings or AllSettings when initialization is delayed. A change to an own setting, or one
 * relayed from a child section through SettingChanged, raises SettingChanged and PropertyChanged
 * with the setting's raw name. Saving runs a caller action, then commits modified settings through
 * the whole tree, rejecting pending edits everywhere if anything throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EvneNo.Config
{
  public class SettingValueParent : SectionsHolder, ISettingValueParent
  {
    public const string Separator = ".";
    private readonly bool delayedInitialization;
    /// <summary>
    /// Guards InitializeSettings so that reflection and section registration happen only once.
    /// </summary>
    private bool initialized;
    protected readonly List<ISettingValue> settings = new List<ISettingValue>();

    public event TypedEventHandler<SettingValueParent, ISettingValue> SettingChanged;

    protected SettingValueParent(bool delayedInitialization = false)
    {
      this.delayedInitialization = delayedInitialization;
    }

    public virtual SettingsRepository Repository { get { return null; } }

    public string Name { get; private set; }

    public Guid? UserId { get; private set; }

    public void Initialize(string name = null, Guid? userId = null)
    {
      UserId = userId;
      // A null name becomes empty, so a top-level setting Timeout gets the full name ".Timeout".
      Name = name ?? string.Empty;
      if (!delayedInitialization)
      {
        EnsureInitialized();
      }
    }

    protected void EnsureInitialized()
    {
      if (initialized) return;
      InitializeSettings();
      initialized = true;
    }

    protected virtual void InitializeSettings()
    {
      var properties = GetType().GetProperties();

      foreach (var property in properties)
      {
        // Matches property types implementing ISettingValue by interface name; a setting already
        // bound to a parent is skipped, so it is never registered twice.
        if (property.PropertyType.GetInterface(typeof(ISettingValue).Name) == null || IsExcluded(property)) continue;
        var value = property.GetValue(this, null) as ISettingValue;
        if (value != null && value.Parent == null)
        {
          AddNew(value, property.Name);
        }
      }

      // This parent's name is the prefix, so names chain: a parent "Auth" with section property
      // Policy yields "Auth.Policy".
      InitializeSections(UserId, Name);
      foreach (var section in sections)
      {
        // Relays child changes so listeners on this parent see settings at any depth.
        section.SettingChanged += (sender, setting) => OnSettingValueChanged(setting);
      }
    }

    protected void AddNew(ISettingValue setting, string name)
    {
      if (setting == null) throw new ArgumentNullException(nameof(setting));
      setting.Initialize(this, name);
      settings.Add(setting);
    }

    public ReadOnlyCollection<ISettingValue> Settings
    {
      get
      {
        EnsureInitialized();
        return settings.AsReadOnly();
      }
    }

    public IEnumerable<ISettingValue> AllSettings
    {
      get
      {
        EnsureInitialized();
        return GetAllSettings();
      }
    }

    /// <summary>
    /// Own settings, then those of the child sections and their descendants.
    /// </summary>
    private IEnumerable<ISettingValue> GetAllSettings()
    {
      foreach (var setting in settings)
      {
        yield return setting;
      }
      foreach (var setting in sections.SelectMany(s => s.GetAllSettings()))
      {
        yield return setting;
      }
    }

    public void Clear()
    {
      AllSettings.ForEach(p => p.Clear());
    }

    public void Reset(bool onlyModified = true, bool commit = true)
    {
      if (!onlyModified)
      {
        // Only a full reset forces discovery; a modified-only reset on an uninitialized parent has
        // nothing registered and does nothing.
        EnsureInitialized();
      }
      settings.ForEach(p =>
      {
        if (!onlyModified || p.Modified)
        {
          p.Reset(commit);
        }
      });
      // Recurses into each child section with the same flags.
      sections.ForEach(s => s.Reset(onlyModified, commit));
    }

    public virtual bool Modified
    {
      get
      {
        // Does not force discovery; an uninitialized parent reports false.
        return settings.Any(v => v.Modified) || sections.Any(s => s.Modified);
      }
    }

    protected void SaveSettings(Action action)
    {
      // With nothing modified anywhere in the tree, the action is not run.
      if (!Modified)
      {
        return;
      }
      try
      {
        if (action != null)
        {
          action();
        }
        settings.ForEach(s => s.Commit());
        // Children are saved with no action, so only this parent's action runs; Commit ignores
        // unmodified settings.
        sections.ForEach(s => s.SaveSettings(null));
      }
      catch (Exception)
      {
        // Rejects pending edits across the tree and rethrows; settings committed before the
        // failure stay committed, since Reject ignores unmodified ones.
        GetAllSettings().ForEach(s => s.Reject());
        throw;
      }
    }

    public virtual void UpdateSettingValue(ISettingValue setting)
    {
      // A plain parent cannot load values, so reading an unloaded setting throws here unless a
      // subclass overrides this.
      throw new NotSupportedException();
    }

    protected virtual void OnSettingValueChanged(ISettingValue setting)
    {
      if (setting == null) throw new ArgumentNullException(nameof(setting));
      SettingChanged.Call(this, setting);
      // The property name is the setting's raw name, which equals the C# property name when
      // InitializeSettings registered it.
      RaisePropertyChanged(setting.RawName);
    }

    void ISettingValueParent.OnSettingValueChanged(ISettingValue setting)
    {
      OnSettingValueChanged(setting);
    }

    public virtual string GetSettingFullName(ISettingValue setting)
    {
      if (setting == null) throw new ArgumentNullException(nameof(setting));
      // Example: Name "Auth.Policy" and raw name MinLength give "Auth.Policy.MinLength".
      return Name + Separator + setting.RawName;
    }
  }
}
