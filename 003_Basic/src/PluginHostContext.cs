using Gardalor;

public static class PluginHostContext
{
	/// <summary>
	/// Null until BasicPlugin.Initialize stores the host's factory.
	/// </summary>
	private static Gardalor.IPluginHostFactory pluginHostFactory;

	public static Gardalor.IPluginHostFactory PluginHostFactory {
		get { return pluginHostFactory; }
		private set { pluginHostFactory = value; }
	}

	public static void SetPluginHostFactory(Gardalor.IPluginHostFactory factory)
	{
		PluginHostFactory = factory;
	}
}
