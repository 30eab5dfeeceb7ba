/*
 * Holds host services in static properties that stay null until Configure runs; each call replaces
 * all three.
 */
using Gardalor;

public static class PluginServices
{
	public static IPluginAppInfo AppInfo { get; private set; }
	public static IMcLogMgr LogManager { get; private set; }
	public static IJsonConverter JsonConverter { get; private set; }
	public static void Configure(IPluginHost host)
	{
		AppInfo = host.GetAppInfo();
		LogManager = host.GetLogManager();
		JsonConverter = host.GetJsonConverter();
	}
}
