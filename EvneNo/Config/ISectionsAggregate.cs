/*
 * Contract for a holder of a settings repository that can clear and save.
 */
namespace EvneNo.Config
{
  public interface ISectionsAggregate
  {
    SettingsRepository Repository { get; }

    void Clear();

    bool? Save();
  }
}
