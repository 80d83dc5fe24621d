/*
 * Exposes read-only directory settings (validity, observable forests, search timeout) with
 * property-change notification.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using EvneNo.Ldap;

namespace EvneNo.Config
{
  public interface IActiveDirectoryConfiguration : INotifyPropertyChanged
  {
    bool IsValid { get; }

    ObservableCollection<Forest> Forests { get; }

    int SearchTimeout { get; }
  }
}
