/*
 * Plugin entry point that registers the event type, the event processor and the open-door external
 * action with the host during Initialize. Initialize also stores a host-provided logger named
 * "Zalleren" in a static property.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using VelvoVik;
using VelvoVik.Settings.ExternalActionSettings;
using PluginGUILocalizedNameAttribute = Gardalor.PluginGUILocalizedNameAttribute;
using PluginHasSettingsAttribute = Gardalor.PluginHasSettingsAttribute;

[PluginHasSettings]
[Guid("11608B81-6C52-4B14-B468-BD250F1BD3AB")]
[PluginGUILocalizedName("Plugins.Integration.Zalleren.PluginName")]
internal class VelvoVik2 : IPlugin
{
    private readonly Guid _id = new Guid("97989F74-2D58-47FC-ACF1-D2B2DE2BB109");
    private readonly string _name = "Plugins.Integration.Zalleren.PluginName";
    private readonly string _description = string.Empty;

    /// <summary>
    /// Static and shared by all instances; it stays null until Initialize runs, so the event
    /// processor's logging calls depend on Initialize having run first.
    /// </summary>
    public static IMcLogger Logger { get; set; }

    public Guid Id => this._id;

    public string Name => this._name;

    public string Description => this._description;

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(ZallerenEvent));
        host.RegisterEventProcessor(typeof(ZallerenEventProcessor));
        
        Logger = host.GetLogManager().GetLogger("Zalleren");
        host.RegisterExternalAction(typeof(ZallerenOpenDoorExternalAction));
    }  
}
