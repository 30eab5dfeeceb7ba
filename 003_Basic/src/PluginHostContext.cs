using Gardalor;

public static class PluginHostContext
{
	/// <summary>
	/// Null until BasicPlugin.Initialize stores the host's factory.
	/// </summary>
	private static Gardalor.IPluginHostFactory pluginHostFactory;

	public static Gardalor.IPluginHostFactory PluginHostFactory {
		// The one holder, PluginHostHolder's, which the stream code reads.
		get { return PluginHostHolder.Factory; }
		private set { PluginHostHolder.SetPluginHostFactory(value); }
	}

	public static void SetPluginHostFactory(Gardalor.IPluginHostFactory factory)
	{
		PluginHostFactory = factory;
	}

	// The tracking plug-in's members (060's copy of this class): the host's services, the last host attached wins.
	public static Gardalor.IPluginAppInfo AppInfo { get; private set; }

	public static Gardalor.IMcLogMgr LogManager { get; private set; }

	public static Gardalor.IPluginHostFactory HostFactory { get { return PluginHostFactory; } }

	public static void Attach(Gardalor.IPluginHost host)
	{
		AppInfo = host.GetAppInfo();
		LogManager = host.GetLogManager();
		PluginHostFactory = host.CreatePluginHostFabric();
	}
}
