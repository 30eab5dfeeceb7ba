/*
 * Shares one RecordPoller per server IP across the process. The lock makes concurrent callers for
 * the same IP receive one instance.
 */
using System.Collections.Generic;
using GyrfalconPlugin;

internal class PollerRegistry
{
	private static readonly Dictionary<string, RecordPoller> pollers
		= new Dictionary<string, RecordPoller>();
	private static readonly object syncRoot = new object();

	public static RecordPoller GetPoller(ConnectionSettings connectionSettings)
	{
		lock (syncRoot)
		{
			// On reuse, settings other than ServerIp are ignored.
			if (pollers.ContainsKey(connectionSettings.ServerIp))
			{
				return pollers[connectionSettings.ServerIp];
			}
			var q = new RecordPoller(connectionSettings);
			pollers[connectionSettings.ServerIp] = q;
			return q;
		}
	}
}
