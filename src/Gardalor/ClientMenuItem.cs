using System;

namespace Gardalor
{
    /// <summary>
    /// A plug-in's item of the client's menu (IPluginHost.RegisterMenuItem, the older form of IClientPluginMenuItem):
    /// the client initializes it with its tool set, shows its name and calls OnClicked when it is chosen, and disposes
    /// it when the client closes. Its users: 038's IdentMenuItem, 091's PlateRecognitionMenuItem.
    /// </summary>
    public abstract class ClientMenuItem : IDisposable
    {
        public virtual void Initialize(IPluginClientToolSet toolSet)
        {
        }

        public abstract string Name { get; }

        public abstract void OnClicked();

        public virtual void Dispose()
        {
        }
    }
}
