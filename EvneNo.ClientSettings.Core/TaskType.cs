/*
 * Task kinds numbered in order from Unspecified at 0, so ResetProfilePassword is 11.
 */
namespace EvneNo.ClientSettings.Core
{
  public enum TaskType
  {
    Unspecified = 0,
    Search,
    SearchNow,
    SearchAnalysis,
    RemoteSearch,
    GatherData,
    LoadSavedResults,
    OpenLiveMode,
    UpdateHostName,
    DeleteSearchHistory,
    UninstallClient,
    ResetProfilePassword
  }
}
