namespace EvneNo {
    /// <summary>
    /// Application settings that remember whether they still need to be upgraded from a previous version.
    /// </summary>
    public interface IUpgradeableSettings {
        bool NeedsUpgrade { get; set; }
    }
}
