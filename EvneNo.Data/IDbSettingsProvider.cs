using System.Data;

namespace EvneNo.Data
{
    /// <summary>
    /// The command timeout and batch size the data helpers use (see DbSettingsProvider).
    /// </summary>
    public interface IDbSettingsProvider
    {
        int Timeout { get; }

        uint BatchSize { get; }
    }
}
