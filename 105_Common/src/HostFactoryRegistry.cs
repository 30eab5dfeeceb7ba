/*
 * Keeps the host-created plugin host factory; it stays null until SetUpHostFactory runs.
 */
using Gardalor;

public static class HostFactoryRegistry
{
    public static IPluginHostFactory PluginHostFactory
    {
        get;
        private set;
    }

    public static void SetUpHostFactory(IPluginHost host)
    {
        PluginHostFactory = host.CreatePluginHostFabric();
    }
}
