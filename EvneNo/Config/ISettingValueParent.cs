/*
 * Contract for an owner of settings that loads values on demand, hears value changes, builds full
 * names and raises SettingChanged.
 */
using System;
using System.ComponentModel;

namespace EvneNo.Config
{
  public interface ISettingValueParent : INotifyPropertyChanged
  {
    event TypedEventHandler<SettingValueParent, ISettingValue> SettingChanged;

    void UpdateSettingValue(ISettingValue setting);

    void OnSettingValueChanged(ISettingValue setting);

    string GetSettingFullName(ISettingValue setting);

    Guid? UserId { get; }

    string Name { get; }

    SettingsRepository Repository { get; }
  }
}
