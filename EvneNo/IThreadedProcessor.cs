namespace EvneNo {
    /// <summary>
    /// A long-running processor that tells its workers when to stop.
    /// </summary>
    public interface IThreadedProcessor {
        bool IsStop { get; }
    }
}
