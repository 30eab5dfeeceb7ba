/*
 * Holds the host's app info, log manager and plugin host factory in static properties shared
 * across the plugin. They stay null until Attach copies them from a host, and only Attach can set
 * them, so each later call replaces all three.
 */
using System.Diagnostics;

public static class PluginHostContext
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	static Gardalor.IPluginAppInfo _appInfo;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	static Gardalor.IMcLogMgr _logManager;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	static Gardalor.IPluginHostFactory _hostFactory;

	public static Gardalor.IPluginAppInfo AppInfo { get { return _appInfo; } private set { _appInfo = value; } }

	public static Gardalor.IMcLogMgr LogManager { get { return _logManager; } private set { _logManager = value; } }

	public static Gardalor.IPluginHostFactory HostFactory { get { return _hostFactory; } private set { _hostFactory = value; } }

	public static void Attach(Gardalor.IPluginHost host)
	{
		AppInfo = host.GetAppInfo();
		LogManager = host.GetLogManager();
		HostFactory = host.CreatePluginHostFabric();
	}
}
