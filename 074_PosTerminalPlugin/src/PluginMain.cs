/*
 * Registers the plugin's two external event types, its event processor, logger, real-time
 * visualizer and receipt journal menu item with the host, all at once, when the host calls
 * Initialize.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using PosTerminalPlugin.EventsReceiving.Events;


[PluginHasSettings]
[PluginGUILocalizedName("Plugins.Integration.PosTerminal.PluginName")]
class PluginMain : IPlugin
{
    private readonly Guid _pluginId = new Guid("A4C24966-9701-40CA-8CF4-A8C83252B9AD");
    private readonly string _pluginName = "Plugins.Integration.PosTerminal.PluginName";
    private readonly string _description = string.Empty;

    public Guid Id => _pluginId;
    public string Name => _pluginName;
    public string Description => _description;

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(PosTerminalReceiptRowEvent));
        host.RegisterExternalEvent(typeof(PosTerminalFinishedReceiptEvent));
        host.RegisterEventProcessor(typeof(PosTerminalEventProcessor));
        PosTerminalLogger.Initialize(host.GetLogManager());

        // This Guid is the same value as the Guid attribute on PosTerminalEventProcessor, so the
        // visualizer and menu item are registered against the same identifier as the processor.
        var posTerminalPluginId = new List<Guid>() { new Guid("87054AD1-6EC0-4CD0-8DBC-FDF8D9D29B8C") };
        host.RegisterRTVisualizer(typeof(PosTerminalVisualizer), posTerminalPluginId);
        host.RegisterMenuItem(typeof(ReceiptJournalMenuItem), posTerminalPluginId);
    } 
}
