using System;
using Gardalor;

/// <summary>
/// The server's run state and its saved per-channel states (the saveable state, kept across restarts): a part takes
/// read or write access to the saveable state and gives it back (RunWithAccess does both around an action), and has it
/// written to the state file (at once, or once changed and an interval has passed).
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

    /// <summary>Writes the saveable state to the state file now.</summary>
    void PersistState();

    /// <summary>Writes the saveable state when it changed and the interval (ms) has passed since the last write access.</summary>
    void PersistIfIntervalElapsed(int interval);
}
