/*
 * Plugin entry point: Initialize registers the file-system external system under
 * FaceProviderFactory.FileSystemSystemId with a localized display name, then registers a new
 * FaceProviderFactory under that same id, linking the system to its provider factory.
 */
using System;
using Gardalor;
using Gardalor.ExternalSystemSync;
using Localization;
using Strings = Localization.Strings;

class FileSystemPlugin : IPlugin
{
    private readonly Guid _pluginId = new Guid("F73DF88D-9CF0-4CEB-B7C0-2456990294EC");
    public Guid Id { get { return _pluginId; } }

    public string Name { get { return String.Empty; } }
    public string Description { get { return String.Empty; } }

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalSystem(FaceProviderFactory.FileSystemSystemId, Strings.Plugins.Integration.FileSystem.PluginName);
        host.RegisterExternalFaceProviderFactory(FaceProviderFactory.FileSystemSystemId, new FaceProviderFactory());
    }
}
