/*
 * Keeps a map from server id to connection time that can be updated per server or cleared all at
 * once, and turns it into a TimedServersConnectionsInfo stamped with the current UTC time. Every
 * member takes the same lock, so updates and snapshot creation never overlap.
 */
using System;
using System.Collections.Generic;
using Gardalor.ConfigProviding;

internal class ConnectionTimeCache
{
    private readonly object syncRoot = new object();
    /// <summary>
    /// Setting an id that is already present overwrites its time; removing an absent id does
    /// nothing.
    /// </summary>
    private readonly Dictionary<Guid, DateTime> connectionTimes = new Dictionary<Guid, DateTime>();

    public TimedServersConnectionsInfo CreateTimedServersConnectionsInfo()
    {
        lock (this.syncRoot)
        {
            // The dictionary itself is passed in, and the lock is held only while the constructor
            // runs.
            return new TimedServersConnectionsInfo(this.connectionTimes, DateTime.UtcNow);
        }
    }

    public void SetConnectionTime(Guid serverId, DateTime connectionTime)
    {
        lock (this.syncRoot)
        {
            this.connectionTimes[serverId] = connectionTime;
        }
    }

    public void RemoveConnectionTime(Guid serverId)
    {
        lock (this.syncRoot)
        {
            this.connectionTimes.Remove(serverId);
        }
    }

    public void ClearConnectionTimes()
    {
        lock (this.syncRoot)
        {
            this.connectionTimes.Clear();
        }
    }
}
