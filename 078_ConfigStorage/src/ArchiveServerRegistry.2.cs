/*
 * Tracks archive servers by id together with the UTC time each was last reported, and returns
 * those still considered live. AddOrUpdateServer and GetActiveServers share one dictionary under a
 * single lock, so registration and reads can run on different threads. Stale entries are not
 * removed; they are filtered out on read.
 */
using System;
using System.Collections.Generic;


internal class ArchiveServerRegistry
{
    private readonly object _syncRoot = new object();
    private readonly Dictionary<Guid, ServerEntry> _servers =
        new Dictionary<Guid, ServerEntry>();

    public void AddOrUpdateServer(Guid serverId, Gardalor.Archiving.ArchiveServerInfo serverInfo)
    {
        lock (_syncRoot)
        {
            // The indexer replaces any existing entry for the same id, so a repeated report
            // refreshes both the info and the timestamp instead of throwing.
            _servers[serverId] = new ServerEntry(serverInfo, DateTime.UtcNow);
        }
    }

    public Dictionary<Guid, Gardalor.Archiving.ArchiveServerInfo> GetActiveServers()
    {
        Dictionary<Guid, Gardalor.Archiving.ArchiveServerInfo> result =
            new Dictionary<Guid, Gardalor.Archiving.ArchiveServerInfo>();
        lock (_syncRoot)
        {
            DateTime now = DateTime.UtcNow;
            foreach (KeyValuePair<Guid, ServerEntry> entry in _servers)
            {
                // An entry is kept only while TimeHelper.HasElapsed reports that the 45000
                // threshold has not passed between its LastSeen and the single `now` shared by the
                // whole scan.
                if (!TimeHelper.HasElapsed(
                now, entry.Value.LastSeen, 45000d, true))
                {
                    result.Add(entry.Key, entry.Value.ServerInfo);
                }
            }
        }
        return result;
    }

    private class ServerEntry
    {
        private readonly Gardalor.Archiving.ArchiveServerInfo _serverInfo;
        private readonly DateTime _lastSeen;

        public ServerEntry(Gardalor.Archiving.ArchiveServerInfo serverInfo, DateTime lastSeen)
        {
            _serverInfo = serverInfo;
            _lastSeen = lastSeen;
        }

        public Gardalor.Archiving.ArchiveServerInfo ServerInfo
        {
            get { return _serverInfo; }
        }

        public DateTime LastSeen
        {
            get { return _lastSeen; }
        }
    }
}
