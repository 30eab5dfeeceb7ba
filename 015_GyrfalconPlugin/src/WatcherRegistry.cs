/*
 * Shares one PlateEventPoller per server IP across the process; the lock makes concurrent first
 * requests for an IP create just one.
 */
using System.Collections.Generic;
using GyrfalconPlugin;
using MySqlConnector;


class WatcherRegistry
{
    private static readonly Dictionary<string, PlateEventPoller> ExtractorDictionary = new Dictionary<string, PlateEventPoller>();
    private static readonly object syncObject= new object();
    public static PlateEventPoller GetOrCreate(ConnectionSettings connectionSettings)
    {
        lock (syncObject)
        {
            // Only ServerIp is the key, so later settings with the same IP but other values get
            // the existing poller.
            if (ExtractorDictionary.ContainsKey(connectionSettings.ServerIp))
                return ExtractorDictionary[connectionSettings.ServerIp];
            PlateEventPoller newExctractor= new PlateEventPoller(connectionSettings);
            ExtractorDictionary[connectionSettings.ServerIp] = newExctractor;
            return newExctractor;

        }
    }
}
