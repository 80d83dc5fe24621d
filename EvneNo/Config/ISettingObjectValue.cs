/*
 * Contract reporting whether an object value equals its default.
 */
namespace EvneNo.Config
{
  public interface ISettingObjectValue
  {
    bool IsDefault { get; }
  }
}
