/*
 * Stores the factory created by the host; it stays null until Initialize runs during plugin
 * start-up.
 */
using Gardalor;

namespace FaceRecognition
{
    public static class PluginHostFactoryManager
    {
        public static IPluginHostFactory PluginHostFactory { get; private set; }

        public static void Initialize(IPluginHost host)
        {
            PluginHostFactory = host.CreatePluginHostFabric();
        }
    }
}
