/*
 * Keeps the distinct set of server URLs to query, falling back to the client's configured server
 * when none has been added.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;

internal class ServerUrlsRegistry : IService, IServerUrlRegistry
{
    private readonly HashSet<ServerUrls> _serverUrls;
    public ServerUrlsRegistry()
    {
        _serverUrls = new HashSet<ServerUrls>();
    }
    public void AddServerUrl(ServerUrls serverUrls)
    {
        // Duplicates, judged by ServerUrls equality, are ignored.
        if (_serverUrls.Contains(serverUrls))
        {
            return;
        }
        _serverUrls.Add(serverUrls);
    }
    public List<ServerUrls> GetServerUrls()
    {
        if (_serverUrls.Any())
        {
            return _serverUrls.ToList();
        }
        // The fallback entry is built on each call from the client init args and is never stored
        // in the set.
        ServerUrls defaultUrls = new ServerUrls(NetworkProtocolProvider.GetClientInitArgs().GetServerUrl());
        return new List<ServerUrls>
        {
            defaultUrls
        };
    }
}
