/*
 * Keeps a lock-guarded map of archive servers keyed by id, each stamped with the UTC time it was
 * last registered, and picks out entries by how long ago that was. RegisterServer and
 * GetStaleServers take the same lock, so a selection is never built while the map is changing.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;

internal class ArchiveServerTracker
{
  private readonly object _syncRoot = new object();
  private readonly Dictionary<Guid, RegisteredArchiveServer> _servers = new Dictionary<Guid, RegisteredArchiveServer>();

  public void RegisterServer(Guid serverId, ArchiveServerInfo serverInfo)
  {
    lock (_syncRoot)
    {
      // Registering an id that is already present replaces its entry and restarts its timestamp.
      _servers[serverId] = new RegisteredArchiveServer(serverInfo, DateTime.UtcNow);
    }
  }

  public Dictionary<Guid, ArchiveServerInfo> GetStaleServers()
  {
    var result = new Dictionary<Guid, ArchiveServerInfo>();

    lock (_syncRoot)
    {
      var now = DateTime.UtcNow;

      foreach (var server in _servers)
      {
        // An entry is added only when ClientConfigProvider.IsIntervalElapsed returns false for the
        // 45000 interval from its registration. The time is read once, so every entry is judged
        // against the same instant, and the new dictionary can be used outside the lock.
        if (!ClientConfigProvider.IsIntervalElapsed(now, server.Value.RegisteredAt, 45000, true))
          result.Add(server.Key, server.Value.ServerInfo);
      }
    }

    return result;
  }

  private class RegisteredArchiveServer
  {
    private readonly ArchiveServerInfo _serverInfo;
    private readonly DateTime _registeredAt;

    public RegisteredArchiveServer(ArchiveServerInfo serverInfo, DateTime registeredAt)
    {
      _serverInfo = serverInfo;
      _registeredAt = registeredAt;
    }

    public ArchiveServerInfo ServerInfo { get { return _serverInfo; } }
    public DateTime RegisteredAt { get { return _registeredAt; } }
  }
}
