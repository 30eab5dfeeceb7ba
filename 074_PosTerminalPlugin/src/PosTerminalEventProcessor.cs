/*
 * Connects a ReceiptMonitor to the host's event pipeline. Initialize builds the monitor from the
 * channel settings and subscribes to it, and each receipt event the monitor raises is passed on
 * through GenerateEvent. EditSettings shows a modal window over a copy of the settings. Dispose
 * unsubscribes and releases the monitor, so events flow only between a successful Initialize and
 * Dispose.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Helpers;
using PosTerminalPlugin.Settings;


[PluginHasSettings]
[PluginGUILocalizedName("Plugins.Integration.PosTerminal.PluginName")]
[Guid("87054AD1-6EC0-4CD0-8DBC-FDF8D9D29B8C")]
class PosTerminalEventProcessor : Gardalor.RealTimeFrameProviding.EventProcessor
{
    private ReceiptMonitor _eventsReceiver;

    public override void Initialize(PluginSettings settings)
    {
        // Without channel settings no monitor is created, so no events are raised and Dispose has
        // nothing to release.
        if (settings.channelSpecificSettings == null)
        {
            PosTerminalLogger.LogError("An error occured while initialize Pos terminal plugin. Empty configuration.");
            return;
        }

        try
        {
            // The cast throws if the settings are of another type; the catch below logs the error
            // and leaves the processor without a monitor.
            var channelSettings = (PosTerminalChannelSettings)settings.channelSpecificSettings;
            _eventsReceiver = new ReceiptMonitor(channelSettings);
            _eventsReceiver.ReceiptEventReceived += ReceiptEventReceivedEventHandler;
        }
        catch (Exception e)
        {
            PosTerminalLogger.LogInfoException(e, $"Error while initializing Pos terminal event processor\n {settings.channelSpecificSettings}");
        }
    }

    public override PluginSettings EditSettings(PluginSettings settings)
    {
        if (settings.channelSpecificSettings == null)
        {
            settings.channelSpecificSettings = new PosTerminalChannelSettings();
        }
        // The view model works on a copy, so the stored settings are replaced only when ShowDialog
        // returns true.
        var settingsViewModel = new PosTerminalSettingsViewModel((settings.channelSpecificSettings as PosTerminalChannelSettings)?.GetCopy());
        var posTerminalSettingsForm = new PosTerminalSettingsWindow(settingsViewModel)
        {
            Owner = AncestorHelper.FindActiveWindow()
        };
        var dialogResult = posTerminalSettingsForm.ShowDialog();
        if (dialogResult != null && (bool)dialogResult)
        {
            settings.channelSpecificSettings = settingsViewModel.BuildSettings();
        }
        return settings;
    }

    public override void Dispose()
    {
        if (_eventsReceiver != null)
        {
            _eventsReceiver.ReceiptEventReceived -= ReceiptEventReceivedEventHandler;   
            _eventsReceiver.Dispose();
            _eventsReceiver = null;
        }
    }

    private void ReceiptEventReceivedEventHandler(RawEvent posTerminalReceiptEvent)
    {
        GenerateEvent(posTerminalReceiptEvent, false);   
    }
}
