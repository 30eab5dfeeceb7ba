/*
 * Holds the factory made by the host in a static property, null until Initialize runs.
 */
using Gardalor;

public static class PluginHostFactoryHolder
{
    public static IPluginHostFactory HostFactory { get; private set; }

    public static void Initialize(IPluginHost host)
    {
        HostFactory = host.CreatePluginHostFabric();
    }

}
