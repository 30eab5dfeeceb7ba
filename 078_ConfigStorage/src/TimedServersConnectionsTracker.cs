/*
 * Records the last reported connection time for each server id. One lock guards the dictionary, so
 * calls from several threads don't interleave. Setting an id that is already present overwrites
 * its time, and removing an absent id does nothing.
 */
using System;
using System.Collections.Generic;
using Gardalor.ConfigProviding;
using Gardalor;

internal class TimedServersConnectionsTracker
{
    public TimedServersConnectionsInfo CreateTimedServersConnectionsInfo()
    {
        lock (_syncRoot)
        {
            // Each snapshot is stamped with the current UTC time, taken under the same lock as the
            // map.
            return new TimedServersConnectionsInfo(_connectionTimes, DateTime.UtcNow);
        }
    }

    public void SetConnectionTime(Guid serverId, DateTime connectionTime)
    {
        lock (_syncRoot)
        {
            _connectionTimes[serverId] = connectionTime;
        }
    }

    public void RemoveConnection(Guid serverId)
    {
        lock (_syncRoot)
        {
            _connectionTimes.Remove(serverId);
        }
    }

    public void ClearConnections()
    {
        lock (_syncRoot)
        {
            _connectionTimes.Clear();
        }
    }

    private readonly Dictionary<Guid, DateTime> _connectionTimes = new Dictionary<Guid, DateTime>();

    private readonly object _syncRoot = new object();
}
