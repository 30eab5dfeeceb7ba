using System.IO;

namespace Gardalor.GUI
{
    /// <summary>
    /// The client's configuration folder: the program data folder's Client (the bridge keeps its
    /// GateVideoBridge.settings there).
    /// </summary>
    public class ClientConfigRootPathProvider : IClientConfigRootPathProvider
    {
        public string ConfigPaths
        {
            get { return Path.Combine(AppDataLocator.GetAppDataPath(), "Client"); }
        }
    }
}
