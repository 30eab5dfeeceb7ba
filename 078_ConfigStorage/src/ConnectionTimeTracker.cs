/// <summary>
/// Keeps a map from server connection ids to their connection timestamps. Every method takes the
/// same lock, so a snapshot, a save, a removal and a clear never run at the same time.
/// </summary>
internal class ConnectionTimeTracker
{
    public Gardalor.ConfigProviding.TimedServersConnectionsInfo CreateTimedServersConnectionsInfo()
    {
        lock (_lock)
        {
            // The second argument is the snapshot moment in UTC, taken inside the lock alongside
            // the dictionary.
            return new Gardalor.ConfigProviding.TimedServersConnectionsInfo(_connectionInfo, System.DateTime.UtcNow);
        }
    }

    public void SaveConnection(System.Guid serverConnectionId, System.DateTime connectionTimestamp)
    {
        lock (_lock)
        {
            // Assigning through the indexer overwrites the timestamp of an id that is already
            // present; Add would throw instead.
            _connectionInfo[serverConnectionId] = connectionTimestamp;
        }
    }

    public void RemoveServerConnection(System.Guid serverConnectionId)
    {
        lock (_lock)
        {
            // Removing an unknown id does nothing.
            _connectionInfo.Remove(serverConnectionId);
        }
    }

    public void ClearConnections()
    {
        lock (_lock)
        {
            _connectionInfo.Clear();
        }
    }

    private readonly object _lock = new object();
    private readonly System.Collections.Generic.Dictionary<System.Guid, System.DateTime> _connectionInfo = new System.Collections.Generic.Dictionary<System.Guid, System.DateTime>();
}
