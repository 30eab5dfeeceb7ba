/*
 * Builds a ProWatch channel filter from the plugin settings and turns every alarm and event it
 * raises into a generated ProWatchEvent. Initialize creates the filter and subscribes both
 * handlers, and Dispose tears that down. EditSettings lets the user edit copies in a modal window
 * and writes them back only when the dialog is confirmed.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Helpers;
using TelreVan.EventReceiving;
using TelreVan.ProWatchDataObjects;
using TelreVan.Settings;

[PluginGUILocalizedName("Plugins.Integration.HoneywellProWatch.PluginName")]
[PluginHasSettings]
[System.Runtime.InteropServices.Guid("4F4DB520-1BA3-486A-A996-E4FD78743367")]
class ProWatchEventProcessor : EventProcessor
{
    /// <summary>
    /// Stays null when either settings part is missing or when creating the filter throws.
    /// </summary>
    private ProWatchChannelFilter _eventsReceiver;

    /// <summary>
    /// Safe to call when Initialize never finished, because the receiver stays null then.
    /// </summary>
    public override void Dispose()
    {
        if (_eventsReceiver == null)
            return;

        _eventsReceiver.Dispose();
        _eventsReceiver.AlarmReceived -= HandleAlarmReceived;
        _eventsReceiver.EventReceived -= HandleEventReceived;
    }

    /// <summary>
    /// Because this is async void, the caller returns before the filter exists. A failed cast or a
    /// failed filter creation is caught and logged here, so it never reaches the caller.
    /// </summary>
    public override async void Initialize(PluginSettings s)
    {
        if (s.generalSettings != null && s.channelSpecificSettings != null)
        {
            try
            {
                var generalSettings = (ProWatchGeneralSettings) s.generalSettings;
                var chSettings = (ProWatchChannelSettings) s.channelSpecificSettings;

                _eventsReceiver = await ProWatchChannelFilter.CreateFilterAsync(generalSettings, chSettings);

                _eventsReceiver.AlarmReceived += HandleAlarmReceived;
                _eventsReceiver.EventReceived += HandleEventReceived;
            }
            catch (Exception e)
            {
                ProWatchLog.LogException(e, "Error while initializing Honeywell ProWatch event processor");
            }
        }
    }

    /// <summary>
    /// Missing parts are first filled with defaults and then copied. The window edits only the
    /// copies, so cancelling leaves s with its previous values.
    /// </summary>
    public override PluginSettings EditSettings(PluginSettings s)
    {
        if (s.generalSettings == null)
            s.generalSettings = new ProWatchGeneralSettings();

        var tmpGeneralSettings = (ProWatchGeneralSettings) (s.generalSettings as ProWatchGeneralSettings)?.GetCopy();

        if (s.channelSpecificSettings == null)
            s.channelSpecificSettings = new ProWatchChannelSettings();

        var tmpChannelSettings = (ProWatchChannelSettings) (s.channelSpecificSettings as ProWatchChannelSettings)?.GetCopy();

        using (var vm = new SettingsCoordinator(tmpGeneralSettings, tmpChannelSettings))
        {
            var win = new ProWatchSettingsWindow(vm)
            {
                Owner = AncestorHelper.FindActiveWindow()
            };
            var res = win.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true applies the edits.
            if (res.HasValue && res.Value)
            {
                s.generalSettings = vm.GeneralSettingsVm.GetSettings();
                s.channelSpecificSettings = vm.ChannelSettingsVm.BuildChannelSettings();
            }
        }

        return s;
    }

    private void HandleEventReceived(PwEvent eventDataObject)
    {
        GenerateEvent(new ProWatchEvent(eventDataObject), false);
    }

    /// <summary>
    /// Alarms and events take the same path: each is wrapped in a ProWatchEvent and generated with
    /// the same flag.
    /// </summary>
    private void HandleAlarmReceived(PwEvent eventDataObject)
    {
        GenerateEvent(new ProWatchEvent(eventDataObject), false);
    }
}
