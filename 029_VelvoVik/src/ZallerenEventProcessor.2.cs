/*
 * Per-channel processor that turns live door events into host events, plus a modal settings
 * editor. Initialize gets a LiveEventHubClient from a shared holder using the general settings,
 * builds a door filter from the channel settings and subscribes to live events. OnEventReceived
 * filters each batch and raises a ZallerenEvent. Dispose removes this consumer from the holder,
 * cancels a pending acquisition and unsubscribes. The volatile flags coordinate Dispose with the
 * asynchronous Initialize, which may still be awaiting the client.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using CommonTools.Tools.SharedResource;
using VelvoVik;
using VelvoVik.EventReceiving;
using VelvoVik.EventReceiving.LiveEvent;
using VelvoVik.Settings;
using PluginHasSettingsAttribute = Gardalor.PluginHasSettingsAttribute;

[PluginHasSettings]
[PluginGUILocalizedName("Plugins.Integration.Zalleren.PluginName")]
[Guid("FBB6E858-4BA3-4E94-9F09-A462954B7B4E")]
internal class ZallerenEventProcessor : EventProcessor
{
    private LiveEventHubClient _integration;
    private CancellationTokenSource _lifetimeTcs;
    private volatile bool _isDisposed;
    private volatile bool _isInitialized;
    private ZallerenChannelSettings _channelSetting;

    private LiveEventDoorFilter _eventProcessor;
    
    /// <summary>
    /// As async void, it returns to the host at the first pending await, and later exceptions are
    /// caught and logged here rather than reaching the caller.
    /// </summary>
    public override async void Initialize(PluginSettings settings)
    {
        if (settings.generalSettings == null
            || settings.channelSpecificSettings == null)
        {
            VelvoVik2.Logger.LogError("An error occured while initialize Velvovik. Empty configuration..");
            return;
        }
        // Set before the await so that a Dispose arriving during acquisition gets past its
        // initialized check.
        _isInitialized = true;

        try
        {
            _lifetimeTcs = new CancellationTokenSource();

            var generalSettings = (ZallerenGeneralSettings)settings.generalSettings;
            var channelSettings = (ZallerenChannelSettings)settings.channelSpecificSettings;
            _channelSetting = channelSettings;

            _integration = await SharedResourceHolder<LiveEventHubClient, ZallerenGeneralSettings, SettingsResourceFactory>
                .Instance.GetResourceAsync(generalSettings, _lifetimeTcs.Token);

            // Created before subscribing, so any delivered event finds the filter set.
            _eventProcessor = new LiveEventDoorFilter(_channelSetting);

            _integration.LiveEventReceived += OnEventReceived;

            // If Dispose ran while GetResourceAsync was pending, it found _integration null and
            // returned early, so the handler is removed here instead.
            if (_isDisposed)
                _integration.LiveEventReceived -= OnEventReceived;

        }
        catch (OperationCanceledException ex)
        {
            // Raised when Dispose cancels _lifetimeTcs while the client is still being acquired.
            VelvoVik2.Logger.LogDebugException(ex, "Velvovik was stopped while trying to initialize");
        }
        catch (Exception ex)
        {
            VelvoVik2.Logger.LogException(ex, "An error occured while initializing Velvovik");
        }
    }

    /// <summary>
    /// Fills empty settings with defaults and shows the window over the active window. Both
    /// settings are replaced only when the dialog returns true; otherwise the passed object is
    /// returned with only the defaults added.
    /// </summary>
    public override PluginSettings EditSettings(PluginSettings settings)
    {
        if (settings.generalSettings == null)
            settings.generalSettings = new ZallerenGeneralSettings();

        if (settings.channelSpecificSettings == null)
            settings.channelSpecificSettings = new ZallerenChannelSettings();

        var generalSettings = (ZallerenGeneralSettings)settings.generalSettings;
        var channelSettings = (ZallerenChannelSettings)settings.channelSpecificSettings;

        var viewModel = new ZallerenSettingsViewModel(generalSettings, channelSettings);
        var window = new ZallerenSettingsWindow
        {
            Owner = GUISDK.Helpers.AncestorHelper.FindActiveWindow(),
            DataContext = viewModel
        };

        var result = window.ShowDialog();
        if (result == true)
        {
            settings.generalSettings = viewModel.GeneralSettingsVm.GetGeneralSettings();
            settings.channelSpecificSettings = viewModel.ChannelSettingsVm.BuildSettings();
        }

        return settings;
    }



    public override void Dispose()
    {
        if (_isDisposed) 
            return;
        if (!_isInitialized)
            return;
        _isDisposed = true;

        SharedResourceHolder<LiveEventHubClient, ZallerenGeneralSettings, SettingsResourceFactory>.Instance
            .RemoveConsumer();
        _lifetimeTcs?.Cancel();

        if (_integration == null)
            return;

        _integration.LiveEventReceived -= OnEventReceived;
    }

    /// <summary>
    /// Only the first model of each batch is checked and raised; the rest of the array is not read.
    /// </summary>
    private void OnEventReceived(LiveEventModel[] liveEvents)
    {
        if (!_eventProcessor.PassesDoorFilter(liveEvents[0]))
            return;

        var eventModel = new ZallerenEvent(liveEvents[0]);
        GenerateEvent(eventModel, false);
    }
}
