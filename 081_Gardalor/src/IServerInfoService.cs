/*
 * Answers queries about servers, namely their ids, names, channel counts and URLs, plus a default
 * server id, connection state, host name and version.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.ClientServer;

public interface IServerInfoService : IService
{
    IEnumerable<Guid> GetServerIds();

    string GetServerName(Guid serverId);

    int GetServerChannelCount(Guid serverId);

    Guid GetDefaultServerId();

    /// <summary>
    /// Unlike the other lookups, this one takes a server name rather than a Guid.
    /// </summary>
    bool IsKnownServer(string serverName);

    bool IsConnected();

    string GetHostName();

    string GetVersion();

    ServerUrls GetServerUrls(Guid serverId);
}
