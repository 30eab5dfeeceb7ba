/*
 * Keeps one shared Connection per server IP for the whole process, so repeated Create calls for
 * the same server reuse a single polling connection.
 */
using System.Collections.Generic;
using RayPlugin;

class MonitorRegistry
{
    private static readonly Dictionary<string, Connection> Managers = new Dictionary<string, Connection>();
    private static readonly object SyncRoot = new object();

    public static Connection Create(ConnectionSettings settings)
    {
        lock (SyncRoot)
        {
            // Only ServerIp is the key, so settings with the same IP but a different port or login
            // get the first Connection created. Its constructor, including the first connect
            // attempt, runs while the lock is held.
            if (Managers.ContainsKey(settings.ServerIp))
            {
                return Managers[settings.ServerIp];
            }
            var newManager = new Connection(settings);

            Managers[settings.ServerIp] = newManager;

            return newManager;
        }
    }
}
