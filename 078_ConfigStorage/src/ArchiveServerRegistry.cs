/*
 * Keeps the latest reported info for each archive server, keyed by server id and stamped with the
 * UTC time it arrived, and hands back only the entries whose stamp is recent. Writers and readers
 * share one dictionary guarded by a single lock object. A refresh replaces the whole entry, and a
 * read copies the still-fresh entries into a new dictionary while holding the lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security;




using Gardalor.Archiving;


using Gardalor.Util;

/// <summary>
/// класс, отвечающий за хранение информации об архивных серверах
/// если информация о сервере долго не обновляется, информация о нем не возвращается
/// </summary>
internal class ArchiveServerRegistry
{
	private readonly object _lockObject = new object();
	private readonly Dictionary<Guid, ArchiveServerEntry> _archiveServers = new Dictionary<Guid, ArchiveServerEntry>();
	public void AddOrRefreshArchiveServerInfo(Guid serverId, ArchiveServerInfo serverInfo)
	{
		lock (_lockObject)
		{
			// A repeated id overwrites the old entry, so each report restarts that server's
			// freshness window.
			_archiveServers[serverId] = new ArchiveServerEntry(serverInfo, DateTime.UtcNow);
		}
	}

	public Dictionary<Guid, ArchiveServerInfo> GetActiveServers()
	{
		var result = new Dictionary<Guid, ArchiveServerInfo>();
		lock (_lockObject)
		{
		    var now = DateTime.UtcNow;
			foreach (var serversHolder in _archiveServers)
			{
				// The window is 45000 ms; stale entries stay stored but are left out of the result
				// until a new report refreshes them.
				if (!TimeHelper.HasTimeoutOccured(now, serversHolder.Value.LastSeenUtc, 45000d, true))
				{
				    result.Add(serversHolder.Key, serversHolder.Value.ServerInfo);
				}
			}
		}
		return result;
	}

    private class ArchiveServerEntry
	{
	    private readonly ArchiveServerInfo _value;
	    private readonly DateTime _updateTime;

	    public ArchiveServerEntry(ArchiveServerInfo value, DateTime updateTime)
	    {
	        _value = value;
	        _updateTime = updateTime;
	    }

	    public ArchiveServerInfo ServerInfo => _value;
	    public DateTime LastSeenUtc => _updateTime;
	}
}
