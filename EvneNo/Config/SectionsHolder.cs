/*
 * Collects the settings sections a subclass exposes as public properties. Each non-null,
 * non-excluded section is named after its property, initialized with the user id, and appended to
 * a list that subclasses share and outsiders read only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;

namespace EvneNo.Config
{
  public class SectionsHolder : NotifyPropertyChanged
  {
    protected readonly List<SettingsSection> sections = new List<SettingsSection>();

    protected static bool IsExcluded(PropertyInfo propertyInfo)
    {
      var attribute = TypeHelper.GetCustomAttribute<BrowsableAttribute>(propertyInfo, true);
      // Only an explicit Browsable(false) excludes a property; having no attribute keeps it.
      return attribute != null && !attribute.Browsable;
    }

    protected internal void InitializeSections(Guid? userId, string prefix = null)
    {
      var properties = GetType().GetProperties();

      foreach (var property in properties)
      {
        if (!typeof (SettingsSection).IsAssignableFrom(property.PropertyType) || IsExcluded(property)) continue;
        var section = property.GetValue(this, null) as SettingsSection;
        if (section == null) continue;
        // Prefix "Auth" and property Policy give "Auth.Policy"; a null or empty prefix gives
        // "Policy".
        section.Initialize((!prefix.IsNullOrEmpty() ? prefix + "." : string.Empty) + property.Name, userId);
        sections.Add(section);
      }
    }

    public ReadOnlyCollection<SettingsSection> Sections
    {
      get { return sections.AsReadOnly(); }
    }
  }
}
