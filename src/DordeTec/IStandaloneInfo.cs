/*
 * Exposes a read-only snapshot of server state, port, activity, configurability and licence flags,
 * plus a formatted summary string.
 */
namespace DordeTec
{
    public interface IStandaloneInfo
    {
        string ServerStateString { get; }
        bool IsStatusCorrect { get; }
        string BallonServerState { get; }
        int ServerPort { get; }
        bool IsServerActive { get; }
        bool IsCanConfigureServer { get; }
        bool IsInvalidServer { get; }
        bool IsLicenceCorrect { get; }

        string GetStandaloneInfoString();
    }
}
