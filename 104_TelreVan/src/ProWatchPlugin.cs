/*
 * Plugin entry point. It registers the ProWatch event type and its event processor with the host,
 * then sets up logging from the host's log manager. Its identity values are fixed.
 */
using System;
using System.Collections.Concurrent;
using Gardalor;
using TelreVan.EventReceiving;

[PluginGUILocalizedName("Plugins.Integration.HoneywellProWatch.PluginName")]
[PluginHasSettings]
class ProWatchPlugin : IPlugin
{
    private readonly Guid _pluginGuid = new Guid("FC5F5AFF-F091-47A8-83D5-98D21D8B0E0B");
    private readonly string _pluginName = "ProWatch events plugin";
    private readonly string _pluginComment = string.Empty;

    public Guid Id => _pluginGuid;
    public string Name => _pluginName;
    public string Description => _pluginComment;

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(ProWatchEvent));

        host.RegisterEventProcessor(typeof(ProWatchEventProcessor));

        ProWatchLog.Initialize(host.GetLogManager());
    }
}
