/*
 * A settings parent bound to an aggregate, whose repository loads one setting on demand and loads
 * or saves the whole section.
 */
using System;

namespace EvneNo.Config
{
  public class SettingsSection : SettingValueParent
  {
    protected readonly ISectionsAggregate aggregate;

    public SettingsSection(ISectionsAggregate aggregate, bool delayedInitialization = false) : base(delayedInitialization)
    {
      if (aggregate == null) throw new ArgumentNullException(nameof(aggregate));
      this.aggregate = aggregate;
    }

    public override SettingsRepository Repository
    {
      get { return aggregate.Repository; }
    }

    public void Load(bool forceAll)
    {
      aggregate.Repository.Load(forceAll, this);
    }

    public override void UpdateSettingValue(ISettingValue setting)
    {
      if (setting == null) throw new ArgumentNullException(nameof(setting));
      if (aggregate.Repository == null)
      {
        return;
      }
      string data;
      // Stored text loads without a change event; with no stored entry, the default becomes the
      // committed value, so the repository is not asked again.
      if (aggregate.Repository.GetSettingValue(setting, out data))
      {
        setting.InitializeValue(data, false);
        return;
      }
      setting.Reset(true);
    }

    public bool? Save()
    {
      return aggregate.Repository.Save(this);
    }
  }
}
