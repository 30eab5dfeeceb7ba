namespace Gardalor.GUI
{
    /// <summary>
    /// A plug-in's entry of the client's tool panel (IPluginHost.RegisterMenuItem): shown while the plug-in is active,
    /// opening the plug-in's window when chosen.
    /// </summary>
    public interface IClientPluginMenuItem
    {
        string Header { get; }

        /// <summary>Whether the entry is shown: some channel the user may see runs the plug-in.</summary>
        bool HasActivePlugins(IPluginClientToolSet pluginToolSet);

        void ShowWindow(IPluginClientToolSet pluginToolSet);
    }
}
