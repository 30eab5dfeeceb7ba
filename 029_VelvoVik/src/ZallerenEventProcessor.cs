/*
 * Per-channel processor that gets a LiveEventClient from a holder shared across processors and
 * keyed by the general settings. It passes each delivered event through a ZallerenUserInfoProvider
 * built from the channel settings, and raises the allowed ones as ZallerenEvent through
 * GenerateEvent. InitializeAsync and StopProcessing coordinate through two volatile flags. runned
 * means initialization got past the configuration check, and cleared means stop has already run.
 * Because InitializeAsync awaits the shared resource, StopProcessing can run while that wait is
 * pending. EditSettings shows a modal dialog and writes the edited settings back only when the
 * dialog is confirmed.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using GUISDK.Helpers;
using VelvoVik;
using VelvoVik.EventReceiving.LiveEvent;
using VelvoVik.Settings;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using CommonTools.Tools.SharedResource;

[PluginGUILocalizedName("Plugins.Integration.Zalleren.PluginName")]
[PluginHasSettings]
[Guid("FBB6E858-4BA3-4E94-9F09-A462954B7B4E")]
class ZallerenEventProcessor : EventProcessor
{
    private LiveEventClient zallerenConnector;

    private CancellationTokenSource disposeCts;

    /// <summary>
    /// Set once by StopProcessing and read after subscribing in InitializeAsync, so a stop that
    /// happened during the await does not leave a handler attached.
    /// </summary>
    private volatile bool cleared;

    /// <summary>
    /// Set only once InitializeAsync has passed the null check; before that StopProcessing returns
    /// early and does not call RemoveConsumer for a processor that never requested the resource.
    /// </summary>
    private volatile bool runned;

    private ZallerenChannelSettings channelSettings;

    private ZallerenUserInfoProvider zallerenInfoProvider;

    /// <summary>
    /// async void, so callers cannot await it or see its exceptions; failures are caught and logged
    /// here instead, and a cancellation caused by StopProcessing is logged only at debug level.
    /// </summary>
    public override async void InitializeAsync(PluginSettings channelPluginSettings)
    {
        if (channelPluginSettings.generalSettings == null || channelPluginSettings.channelSpecificSettings == null)
        {
            PluginEntry.Log.LogError("An error occured while initialize Velvovik. Empty configuration..");
            return;
        }

        runned = true;

        try
        {
            disposeCts = new CancellationTokenSource();

            var zallerenGeneralSettings = (ZallerenGeneralSettings)channelPluginSettings.generalSettings;

            channelSettings = (ZallerenChannelSettings)channelPluginSettings.channelSpecificSettings;

            // disposeCts.Token is passed in, so cancelling it in StopProcessing can end a pending
            // wait; that cancellation arrives in the OperationCanceledException branch below.
            zallerenConnector = await SharedResourceHolder<LiveEventClient, ZallerenGeneralSettings, ZallerenClientFactory>.Instance.GetResourceAsync(zallerenGeneralSettings, disposeCts.Token);

            // Created before subscribing, so any delivered event finds the provider set.
            zallerenInfoProvider = new ZallerenUserInfoProvider(channelSettings);

            zallerenConnector.LiveEventReceived += OnNewDataReceived;

            // If StopProcessing ran during the await, zallerenConnector was still null then and
            // its unsubscribe was skipped, so the subscription is undone here.
            if (cleared)
                zallerenConnector.LiveEventReceived -= OnNewDataReceived;
        }
        catch (OperationCanceledException ex)
        {
            PluginEntry.Log.LogDebugException(ex, "Velvovik was stopped while trying to initialize");
        }
        catch (Exception ex)
        {
            PluginEntry.Log.LogException(ex, "An error occured while initializing Velvovik");
            return;
        }
    }

    public override PluginSettings EditSettings(PluginSettings channelPluginSettings)
    {
        // Missing settings are replaced by new defaults so that the casts and the view models
        // below always get objects; the same instance passed in is mutated and returned.
        if (channelPluginSettings.generalSettings == null)
        {
            channelPluginSettings.generalSettings = new ZallerenGeneralSettings();
        }

        if (channelPluginSettings.channelSpecificSettings == null)
        {
            channelPluginSettings.channelSpecificSettings = new ZallerenChannelSettings();
        }

        var generalSettings = (ZallerenGeneralSettings)channelPluginSettings.generalSettings;
        var channelSettings = (ZallerenChannelSettings)channelPluginSettings.channelSpecificSettings;
        


        var vm = new SettingsViewModel(generalSettings, channelSettings);

        var win = new ZallerenSettingsWindow
        {
            Owner = AncestorHelper.FindActiveWindow(),
            DataContext = vm
        };

        var res = win.ShowDialog();  // modal
        // Defaults created above for missing settings remain in the returned object even on
        // cancel.
        if (res != true) return channelPluginSettings; // cancel → return unchanged

        channelPluginSettings.generalSettings = vm.GeneralSettingsVm.GetGeneralSettings();
        channelPluginSettings.channelSpecificSettings = vm.ChannelSettingsVm.BuildSettings();

        return channelPluginSettings;
    }

    public override void StopProcessing()
    {
        if (cleared)
            return;

        if (!runned)
            return;

        // cleared is set before the cancel and the unsubscribe so that an InitializeAsync resuming
        // from its await can see it and detach itself.
        cleared = true;

        SharedResourceHolder<LiveEventClient, ZallerenGeneralSettings, ZallerenClientFactory>.Instance.RemoveConsumer();

        disposeCts?.Cancel();

        if (zallerenConnector != null)
            zallerenConnector.LiveEventReceived -= OnNewDataReceived;
    }

    private void OnNewDataReceived(LiveEventModel[] liveEventModel)
    {
        // Only the first model in each delivered array is filtered and turned into an event; any
        // further entries in the same array are not looked at.
        if (!zallerenInfoProvider.IsAllowed(liveEventModel[0]))
            return;

        var zallerenEvent = new ZallerenEvent(liveEventModel[0]);
        GenerateEvent(zallerenEvent, false);
    }
}
