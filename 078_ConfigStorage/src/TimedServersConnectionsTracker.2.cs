/*
 * Records the last set connection time per server id, with every read and write done under one
 * lock so calls from several threads do not corrupt the dictionary. A snapshot hands the
 * dictionary itself and the current UTC time to TimedServersConnectionsInfo while the lock is
 * held.
 */
using System;
using System.Collections.Generic;
using Gardalor.ConfigProviding;

internal class TimedServersConnectionsTracker
{
    public TimedServersConnectionsInfo CreateTimedServersConnectionsInfo()
    {
        lock (syncRoot)
        {
            return new TimedServersConnectionsInfo(connectionTimes, DateTime.UtcNow);
        }
    }
    public void SetConnectionTime(Guid serverId, DateTime time)
    {
        lock (syncRoot)
        {
            // The indexer adds or overwrites, so the last call for an id wins, whatever its time.
            connectionTimes[serverId] = time;
        }
    }
    public void RemoveConnection(Guid serverId)
    {
        lock (syncRoot)
        {
            // Removing an unknown id does nothing.
            connectionTimes.Remove(serverId);
        }
    }
    public void ClearConnections()
    {
        lock (syncRoot)
        {
            connectionTimes.Clear();
        }
    }
    private readonly object syncRoot = new object();
    private readonly Dictionary<Guid, DateTime> connectionTimes = new Dictionary<Guid, DateTime>();
}
