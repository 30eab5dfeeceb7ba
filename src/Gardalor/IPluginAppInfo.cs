namespace Gardalor
{
    /// <summary>What a plug-in is told of the program it runs in (IPluginHost.GetAppInfo).</summary>
    public interface IPluginAppInfo
    {
        /// <summary>The program's folder: the plug-ins find their resources under it.</summary>
        string AppPath { get; }

        /// <summary>The program's data folder: the plug-ins keep their own files under it.</summary>
        string CommonApplicationConfigPath { get; }
    }
}
