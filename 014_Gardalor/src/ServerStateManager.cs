/*
 * Keeps the server's saveable state and current server state, writes the saveable state to a
 * binary file and reloads it from that file. Callers bracket work on the saveable state with
 * AcquireAccess and ReleaseAccess, or with RunWithAccess. A write release marks the state dirty,
 * and PersistIfIntervalElapsed saves it once the interval has passed. LoadState replaces the
 * in-memory state from the file and, when the server is Started, drops channel states whose
 * channel config is not found. _syncRoot guards the server state, the dirty flag and file writes,
 * while a monitor on the saveable object itself guards its contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor;

using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.Util;

internal class ServerStateManager : Gardalor.IService, ServerStateHolder
{
    /// <summary>
    /// This instance also serves as the monitor object for AcquireAccess and ReleaseAccess.
    /// </summary>
    private ServerStateSaveable _saveableState;
    private ServerStates _serverState;
    /// <summary>
    /// Set by a write release or by LoadState pruning channels, and cleared only when
    /// PersistIfIntervalElapsed serializes.
    /// </summary>
    private bool _isDirty;
    public ServerStateSaveable GetSaveableState() { return _saveableState; }
    private void SetSaveableState(ServerStateSaveable value) { _saveableState = value; }
    public ServerStates GetServerState() { lock (_syncRoot) { return _serverState; } }
    /// <summary>
    /// The config provider is notified while the lock is still held, so changes are reported in the
    /// order they are applied.
    /// </summary>
    public void SetServerState(ServerStates value) { lock (_syncRoot) { _serverState = value; _serverConfigProviderGetter.GetServerConfigProvider().NotifyServerStateChanged(_serverState); } }

    int _lastSaveTick;
    /// <summary>
    /// Remembers the type passed to the latest AcquireAccess, so ReleaseAccess knows whether to
    /// mark the state dirty.
    /// </summary>
    ServerStateAccess _currentAccess;
    private readonly IChannelsConfigReader _channelsConfigReader;
    private readonly object _syncRoot = new object();
    private readonly IServerConfigProviderSource _serverConfigProviderGetter;

    public ServerStateManager(IChannelsConfigReader channelsConfigReader, IServerConfigProviderSource serverConfigProviderGetter)
    {
        if (channelsConfigReader == null)
            throw new ArgumentNullException("channelsConfigReader");
        if (serverConfigProviderGetter == null)
            throw new ArgumentNullException("serverConfigProviderGetter");

        _channelsConfigReader = channelsConfigReader;
        _serverConfigProviderGetter = serverConfigProviderGetter;
        _lastSaveTick = Environment.TickCount;
        // Starting with an empty saveable state keeps the getter non-null even if LoadState never
        // finds a file.
        SetSaveableState(new ServerStateSaveable());
    }

    public void PersistState()
    {
        // Writes whether or not the state is dirty, and leaves _isDirty unchanged.
        byte[] state = BinarySerializer.Serialize(GetSaveableState());
        WriteState(state);
    }

    public void PersistIfIntervalElapsed(int interval)
    {
        byte[] state = null;
        lock (_syncRoot)
        {
            // Because _isDirty is tested first, the tick passed by reference is only checked and
            // restarted when there are unsaved changes.
            if (_isDirty && TimeoutChecks.RestartIfElapsed(ref _lastSaveTick, interval))
            {
                state = BinarySerializer.Serialize(GetSaveableState());
                _isDirty = false;
            }
            // WriteState takes _syncRoot again, which the reentrant monitor allows on the same
            // thread.
            if (state != null)
                WriteState(state);
        }
    }

    public void LoadState()
    {
        try
        {
            lock (_syncRoot)
            {
                string serverStateAsString = AppPaths2.ServerStateFile;
                if (FileOps.Exists(serverStateAsString))
                {
                    byte[] serializedState = System.IO.File.ReadAllBytes(serverStateAsString);
                    // Content that deserializes to null or to another type leaves the current
                    // state in place.
                    ServerStateSaveable deserializedState = BinarySerializer.Deserialize3(serializedState) as ServerStateSaveable;
                    if (deserializedState != null)
                        SetSaveableState(deserializedState);
                }

                if (GetServerState() == ServerStates.Started)
                {
                    // Entries are collected first and removed in a second loop, so the collection
                    // is not changed while it is being enumerated.
                    List<Tuple<Guid, ChannelAnalyserState>> deleteChannelStates = new List<Tuple<Guid, ChannelAnalyserState>>();
                    foreach (Tuple<Guid, ChannelAnalyserState> kvp in GetSaveableState().ChannelsStates)
                    {
                        if (_channelsConfigReader.FindChannelConfig(kvp.Item1) == null)
                            deleteChannelStates.Add(kvp);
                    }
                    foreach (Tuple<Guid, ChannelAnalyserState> item in deleteChannelStates)
                        GetSaveableState().ChannelsStates.Remove(item);
                    // Pruning marks the state dirty, so the shortened list is saved on a later
                    // interval check.
                    if (deleteChannelStates.Count != 0)
                        _isDirty = true;
                }
            }
        }
        catch (Exception ex)
        {
            // The error is logged and not rethrown, so the caller continues with whatever state
            // was set before the failure.
            ErrorLogger.LogException(ex, "Error while reading server's current state from user settings." + Environment.NewLine);
        }
    }

    public void AcquireAccess(ServerStateAccess accessType)
    {
        // Waits up to 60000 ms for the monitor on the saveable object, and throws on timeout
        // rather than continuing without access.
        if (!System.Threading.Monitor.TryEnter(GetSaveableState(), 60000))
            throw new GardalorException("Не дождались завершения жизни каналов");

        _currentAccess = accessType;
    }

    public void ReleaseAccess()
    {
        // A write release restarts the save timer, so saving waits a full interval after the
        // latest write.
        if (_currentAccess == ServerStateAccess.Write)
        {
            _lastSaveTick = Environment.TickCount;
            _isDirty = true;
        }

        // Monitor.Exit throws if the calling thread does not hold this monitor, so release on the
        // thread that acquired.
        System.Threading.Monitor.Exit(GetSaveableState());
    }

    public void RunWithAccess(ServerStateAccess accessType, Action action)
    {
        // Acquiring before the try means a timeout exception skips the finally and never exits a
        // monitor that is not held.
        AcquireAccess(accessType);
        try
        {
            // A null action still acquires and releases, and under Write access still marks the
            // state dirty.
            if (action == null)
                return;
            action();
        }
        finally
        {
            ReleaseAccess();
        }
    }

    void WriteState(byte[] state)
    {
        // Write failures are logged and swallowed, so callers cannot tell whether the file was
        // saved.
        try
        {
            lock (_syncRoot)
            {
                FileOps.WriteAllBytes(AppPaths2.ServerStateFile, state);
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "Error while saving server's current state to user settings.");
        }
    }
}
