/*
 * Queries every registered server for its info in parallel and returns the collected results. One
 * task per set of server URLs is started through TaskAggregator. Each task adds its reply to a
 * shared ConcurrentBag, which is read once all tasks have finished.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Util;

public class ServerInfoReceiver : IService, IServerClient
{
    private readonly IServerUrlRegistry _serverUrlRegistry;
    public ServerInfoReceiver(IServerUrlRegistry serverUrlRegistry)
    {
        _serverUrlRegistry = serverUrlRegistry;
    }
    public async Task<List<ServerInfoEx>> GetServerInfosAsync()
    {
        try
        {
            // Without client init args no server is queried and an empty list is returned.
            if (NetworkProtocolProvider.GetClientInitArgs() == null)
            {
                return new List<ServerInfoEx>();
            }
            ConcurrentBag<ServerInfoEx> serverInfos = new ConcurrentBag<ServerInfoEx>();
            TaskAggregator aggregator = new TaskAggregator();
            foreach (ServerUrls urls in _serverUrlRegistry.GetServerUrls())
            {
                // Each delegate captures its own copy of the loop's current URLs.
                ServerUrls serverUrls = urls;
                aggregator.StartNew("ReceiveServerInfosEx Task", delegate
                {
                    ServerInfoEx serverInfo = ReceiveServerInfo(serverUrls);
                    serverInfos.Add(serverInfo);
                });
            }
            await aggregator.WhenAll();
            // A ConcurrentBag keeps no order, so the results need not follow the registry order.
            return serverInfos.ToList();
        }
        catch (System.Exception ex)
        {
            // Any exception caught here is logged, and all results are discarded in favour of an
            // empty list.
            ErrorLogger.ReportException(ex, "Ошибка при получении информации о сервере.");
        }
        return new List<ServerInfoEx>();
    }
    private ServerInfoEx ReceiveServerInfo(ServerUrls serverUrls)
    {
        // The as cast gives null when the reply is not a ServerInfoEx, so the list can hold null
        // entries.
        return ServerExecutor.TryExecute(new ServerInfoRequest(serverUrls)) as ServerInfoEx;
    }
}
