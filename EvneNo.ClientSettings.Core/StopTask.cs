namespace EvneNo.ClientSettings.Core
{
  /// <summary>
  /// This specifies what we will do if another instance of EvneNo 
  /// is running when a scheduled task is triggered.
  /// </summary>
  public enum StopTask
    {
      /// <summary>
      /// Each display text finishes a sentence shown to the user, so keep the wording lowercase.
      /// </summary>
      [EnumDisplay("not stop any instances of EvneNo", true)]
      None = 0,

      [EnumDisplay("only stop the same instance of EvneNo", true)]
      Same,

      [EnumDisplay("stop all instances of EvneNo and run this search", true)]
      Any
    }
}
