/*
 * Entry point the host calls to set up the plugin. Initialize registers the event type, the event
 * processor and the open-door external action with the host. It also stores a logger named
 * "Zalleren" in the static Log property, which the other classes log through.
 */
using Gardalor;
using Gardalor.Logging;
using CommonTools.Tools.SharedResource;
using VelvoVik;
using VelvoVik.Settings.ExternalActionSettings;
using VelvoVik.Settings;
using System;
using System.Runtime.InteropServices;

[PluginGUILocalizedName("Plugins.Integration.Zalleren.PluginName")]
[PluginHasSettings]
[Guid("11608B81-6C52-4B14-B468-BD250F1BD3AB")]
class PluginEntry : IPlugin
{
    private readonly Guid _id = new Guid("97989F74-2D58-47FC-ACF1-D2B2DE2BB109");
    private readonly string _name = "Plugins.Integration.Zalleren.PluginName";
    private readonly string _description = string.Empty;

    public Guid Id => _id;

    public string Name => _name;

    public string Description => _description;

    /// <summary>
    /// Static and assigned only in Initialize, so it is null until the host has called Initialize;
    /// ZallerenEventProcessor writes all its errors through it.
    /// </summary>
    public static IMcLogger Log { get; set; }

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(ZallerenEvent));
        host.RegisterEventProcessor(typeof(ZallerenEventProcessor));
        Log = host.GetLogManager().GetLogger("Zalleren");
        host.RegisterExternalAction(typeof(ZallerenOpenDoorExternalAction));
    }
}
