using System;
using Gardalor;

/// <summary>
/// The server's run state and its saved per-channel states (the saveable state, kept across restarts): a part takes
/// read or write access to the saveable state and gives it back (RunWithAccess does both around an action).
/// </summary>
public interface ServerStateHolder
{
    ServerStateSaveable GetSaveableState();

    ServerStates GetServerState();

    /// <summary>Reads the saved states from the state file (the run state is kept).</summary>
    void LoadState();

    void SetServerState(ServerStates value);

    void AcquireAccess(ServerStateAccess accessType);

    void ReleaseAccess();

    void RunWithAccess(ServerStateAccess accessType, Action action);
}
