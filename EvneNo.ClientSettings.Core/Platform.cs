/*
 * Platform kinds with explicit values: Win 1, Mac 2, Linux 3, and All 0.
 */
namespace EvneNo.ClientSettings.Core
{
  /// <summary>
  /// Platform Types.
  /// </summary>
  [GenerateTypeScript("EndpointsClassesAuto", "Endpoints")]
  public enum Platform
  {
    [EnumDisplay(false)]
    All = 0,
    Win = 1,
    Mac = 2,
    Linux = 3
  }
}
