namespace EvneNo.ClientSettings.Core
  {
  /// <summary>
  /// This specifies what we will do if the task missed it's scheduled run time.
  /// </summary>
  public enum MissedTaskAction
    {
    /// <summary>
    /// DoNotRun is pinned to zero so a default value never triggers a missed run.
    /// </summary>
    DoNotRun = 0,
    RunSoonAsPossible,
    RunRandomizedStartTime
    }
}
