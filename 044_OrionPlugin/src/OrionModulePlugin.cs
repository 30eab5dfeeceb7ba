/*
 * Connects an Orion Pro access-control system to the host. The plugin class registers the Orion
 * event types, the event processor, the external system, a face provider factory and a settings
 * control factory with the host. It also sets up a static logger. OrionEventsProcessor gets a
 * shared client wrapper and creates a TCP client, then turns the TCP client's access records and
 * the wrapper's door-opened notices into host events. When two-factor verification is on, channel
 * events go to a matcher whose matches open the door through the wrapper. Stop undoes this wiring
 * and releases the shared wrapper, and PersonRawEvent carries the person data of one Orion event
 * as a verification factor.
 */
using Gardalor;
using CommonTools.Tools.SharedResource;
using GUISDK.Helpers;
using OrionPlugin;
using OrionPlugin.FaceSync.Settings;
using OrionPlugin.Service;
using OrionPlugin.Settings;
using OrionPlugin.FaceSync;
using OrionSettings = OrionPlugin.FaceSync.Settings.OrionSettings;
using System;
using System.Runtime.InteropServices;
using System.Threading;

[PluginGUILocalizedName("Plugins.Integration.Orion.OrionIntegration")]
[PluginHasSettings]
class OrionIntegrationPlugin : IPlugin
{
    /// <summary>
    /// Shared by the processor for all its logging; it stays null until Initialize has run, because
    /// it is assigned as the last step there.
    /// </summary>
    public static IMcLogger Logger { get; private set; }

    /// <summary>
    /// Plugin identifier
    /// </summary>
    public Guid Id { get { return new Guid("66C74091-1816-415F-AFCD-326A639A960A"); } }

    /// <summary>
    /// Plugin name (в данном случае не отображается)
    /// </summary>
    public string Name { get { return string.Empty; } }

    /// <summary>
    /// Short annotation on current plugin version (в данном случае не отображается)
    /// </summary>
    public string Description { get { return string.Empty; } }

    /// <summary>
    /// Performs initialization
    /// </summary>
    /// <param name="host">plugin host</param>
    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(OrionEvent));
        host.RegisterExternalEvent(typeof(OrionDoorOpenedEvent));
        host.RegisterEventProcessor(typeof(OrionEventsProcessor));
        // The face provider factory and the settings control factory below are keyed by the same
        // synchronization id used here.
        host.RegisterExternalSystem(OrionSettings.SynchronizationId, "Orion Pro");

        // One host JSON converter is passed to both factories.
        var serializer = host.GetJsonConverter();
        var factory = new OrionFaceProviderFactory(serializer);
        host.RegisterExternalFaceProviderFactory(OrionSettings.SynchronizationId, factory);

        var settingsControlFactory = new OrionConnectionSettingsControlFactory(serializer);
        host.RegisterExternalSystemSettingsControlFactory(OrionSettings.SynchronizationId, settingsControlFactory);

        Logger = host.GetLogManager().GetLogger("OrionPluginInfo");

    }
}

[PluginGUILocalizedName("Plugins.Integration.Orion.OrionIntegration")]
[Guid("B8DB5BC2-3D5F-4C4E-8774-0F09238290D8")]
[PluginHasSettings]
class OrionEventsProcessor : Gardalor.RealTimeFrameProviding.EventProcessor
{
    /// <summary>
    /// Created last during initialization; Stop uses its null state to tell whether the event
    /// handlers were ever wired.
    /// </summary>
    private OrionTcpClient _orionDataManager;
    private TwoFactorVerificationEventsMatcher _orionEventsSimulator;
    private OrionClientWrapper _orionConnectifyer;
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Both flags are volatile because Stop may run on a different thread while InitializeAsync is
    /// still awaiting.
    /// </summary>
    private volatile bool isDisposed;
    private volatile bool isPluginInitialized;

    /// <summary>
    /// Plugin initialization
    /// </summary>
    /// <param name="d">PluginSettings instance with serialized settings</param>
    public override async void InitializeAsync(PluginSettings d)
    {
        // InitializeAsync is async void, so the host cannot await it or see its exceptions; every
        // failure is caught and logged here instead.
        try
        {
            if (d.generalSettings == null || d.channelSpecificSettings == null)
            {
                OrionIntegrationPlugin.Logger.LogError("An error occured while initialize Orion plugin. Empty configuration..");
                return;
            }

            // Set before the first await so that a Stop arriving during initialization still
            // cancels and releases the shared consumer.
            isPluginInitialized = true;
            var orionGeneralSettings = (OrionGeneralSettings)d.generalSettings;
            var orionChannelSettings = (OrionChannelSettings)d.channelSpecificSettings;
            // The matcher is always created, even with two-factor verification off, so the
            // FactorMatched subscription below and the checks in Stop always have an object.
            _orionEventsSimulator = new TwoFactorVerificationEventsMatcher();

            if (orionChannelSettings.IsTwoFactorVerificationEnabled)
            {
                OrionIntegrationPlugin.Logger.LogInfo("OrionEventsProcessor. Starting two factor verification");
                // Channel events feed the matcher only when two-factor verification is enabled.
                OnChannelEventReceived += _orionEventsSimulator.ProcessChannelEvent;
            }

            _cancellationTokenSource = new CancellationTokenSource();

            // The wrapper is shared among consumers through the holder, keyed by the general
            // settings; the token lets Stop abandon this wait.
            _orionConnectifyer = await SharedResourceHolder<OrionClientWrapper, OrionGeneralSettings, OrionResourceFactory>.Instance.GetResourceAsync(
            orionGeneralSettings, _cancellationTokenSource.Token);

            // Checked again after the await: if Stop cancelled in the meantime, no handlers get
            // wired to a processor that is already stopped.
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            // A matched factor set triggers a door opening through the shared wrapper.
            _orionEventsSimulator.FactorMatched += _orionConnectifyer.OpenDoorAsync;

            _orionDataManager = await OrionTcpClient.CreateAsync(orionGeneralSettings,
                orionChannelSettings, _orionConnectifyer);

            _orionDataManager.ChannelEventRaised += EventEmitter;
            _orionConnectifyer.DoorOpened += OrionConnectifyer_DoorOpened;
            OrionIntegrationPlugin.Logger.LogInfo("Initialized OrionEventsProcessor");
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation is an expected outcome when Stop runs during initialization, so it is
            // logged only at debug level.
            OrionIntegrationPlugin.Logger.LogDebugException(ex, "Orion settings have been reset. Reinitialize Orion plugin.");
        }
        catch (Exception ex)
        {
            OrionIntegrationPlugin.Logger.LogException(ex, "An error occured while initialize plugin");
        }

    }

    /// <summary>
    /// Plugin settings configuration
    /// </summary>
    /// <param name="pluginSettings"></param>
    /// <returns>Changed plugin settings</returns>
    public override PluginSettings EditSettings(PluginSettings pluginSettings)
    {
        try
        {
            // Missing settings are replaced with defaults so the dialog always has objects to
            // bind.
            if (pluginSettings.generalSettings == null)
            {
                pluginSettings.generalSettings = new OrionGeneralSettings();
            }

            var generalSettings = (OrionGeneralSettings)pluginSettings.generalSettings;

            if (pluginSettings.channelSpecificSettings == null)
            {
                pluginSettings.channelSpecificSettings = new OrionChannelSettings();
            }


            var channelOrionSettings = (OrionChannelSettings)pluginSettings.channelSpecificSettings;
            var viewModel = new SettingsViewModel(generalSettings, channelOrionSettings);

            // ShowDialog returns a nullable bool, so only an explicit OK changes the settings.
            if (new OrionSettingsWindow(viewModel) { Owner = AncestorHelper.FindActiveWindow() }.ShowDialog() == true)
            {
                // General settings are always taken on OK, but channel settings are replaced only
                // when the view model reports a connection; otherwise the previous channel
                // settings remain.
                pluginSettings.generalSettings = viewModel.GeneralSettingsVm.GetSettings();
                if (viewModel.ChannelSettingsVm.IsConnected)
                    pluginSettings.channelSpecificSettings = viewModel.ChannelSettingsVm.GetChannelSettings();
            }

            return pluginSettings;
        }
        catch (Exception ex)
        {
            OrionIntegrationPlugin.Logger.LogException(ex, "An error occured while set plugin settings");
            // On failure the input is returned, possibly with default objects already filled in
            // above.
            return pluginSettings;
        }

    }

    /// <summary>
    /// Terminate event processor
    /// </summary>
    public override void Stop()
    {

        // Makes Stop idempotent, so a second call does nothing.
        if (isDisposed == true)
        {
            return;
        }
        // Nothing was set up if initialization stopped at the empty-configuration check.
        if (isPluginInitialized == false)
            return;

        isDisposed = true;
        // Aborts any pending await in InitializeAsync, which then ends through the
        // OperationCanceledException path.
        _cancellationTokenSource.Cancel();

        // Releases this processor's claim on the shared wrapper; this happens even if
        // initialization never obtained it.
        SharedResourceHolder<OrionClientWrapper, OrionGeneralSettings, OrionResourceFactory>.Instance.RemoveConsumer();

        // A null TCP client means initialization did not get far enough to wire the handlers, so
        // there is nothing left to unsubscribe.
        if (_orionDataManager == null)
            return;

        if (_orionConnectifyer != null && _orionEventsSimulator != null)
        {
            _orionEventsSimulator.FactorMatched -= _orionConnectifyer.OpenDoorAsync;
            _orionConnectifyer.DoorOpened -= OrionConnectifyer_DoorOpened;
            // Removing a handler that was never added, as when two-factor verification is off, has
            // no effect on the event.
            OnChannelEventReceived -= _orionEventsSimulator.ProcessChannelEvent;
        }

        _orionDataManager.ChannelEventRaised -= EventEmitter;
        _orionDataManager.Dispose();
    }

    /// <summary>
    /// Processed an event from an external system
    /// </summary>
    /// <param name="orionEvent"></param>
    void EventEmitter(AccessEventRecord orionEvent)
    {
        var orionPacketEvent = new OrionEvent(orionEvent);
        // The record's own alarm flag decides whether the host treats the event as an alarm.
        GenerateEvent(orionPacketEvent, orionEvent.IsAlarmEvent);
    }

    void OrionConnectifyer_DoorOpened(string lastName, string firstName, OrionEventPassMode passMode)
    {
        var evt = new OrionDoorOpenedEvent(lastName, firstName, passMode);
        // Door-opened events are always raised as non-alarm events.
        GenerateEvent(evt, false);
    }
}

/// <summary>
/// Copies the fields it needs from one Orion TEvent at construction. Only the occurrence time can
/// change afterwards, through EventTime.
/// </summary>
class PersonRawEvent : VerificationFactor
{
    private readonly string _lastName;
    private readonly string _firstName;
    private readonly string _middleName;
    private readonly Guid _sourceId;
    private DateTime _occurrenceTime;
    private readonly int _personId;
    private readonly int _passMode;
    private readonly int _itemId;
    private readonly string _itemType;

    public PersonRawEvent(Guid source, DateTime occurrenceTimeUtc, OrionWsdlService.TEvent orionOriginalEvent)
    {
        _lastName = orionOriginalEvent.LastName;
        _firstName = orionOriginalEvent.FirstName;
        _middleName = orionOriginalEvent.MiddleName;
        _sourceId = source;
        SetOccurrenceTime(occurrenceTimeUtc);
        _personId = orionOriginalEvent.PersonId;
        _passMode = orionOriginalEvent.PassMode;
        _itemId = orionOriginalEvent.ItemId;
        _itemType = orionOriginalEvent.ItemType;
    }

    public Guid Source => GetSource();

    public string FirstName => _firstName;

    public string LastName => _lastName;

    public DateTime EventTime { get => GetOccurrenceTime(); set => SetOccurrenceTime(value); }

    public string IdFactor => GetId();

    public string NameFactor => GetFullName();

    public Guid GetSource()
    {
        return _sourceId;
    }

    public DateTime GetOccurrenceTime()
    {
        return _occurrenceTime;
    }

    public void SetOccurrenceTime(DateTime value)
    {
        _occurrenceTime = value;
    }

    public int PersonId
    {
        get { return _personId; }
    }

    public int ItemId
    {
        get { return _itemId; }
    }

    public string ItemType
    {
        get { return _itemType; }
    }

    public int PassMode
    {
        get { return _passMode; }
    }

    public string GetId()
    {
        // The id factor is the person id as a decimal string, for example 42 becomes "42".
        return $"{PersonId}";
    }

    public string GetFullName()
    {
        // The parts are joined by single spaces, and a null part becomes empty; for example
        // "Smith", "John" and a null middle name give "Smith John " with a trailing space.
        return $"{_lastName} {_firstName} {_middleName}";
    }
}
