/*
 * Host-facing event processor that borrows a shared event listener from BiostarEventsClientPool
 * once it has general and channel settings. It forwards each received access event through a
 * BiostarEventForwarder. Initialize builds the forwarder before subscribing, so OnEventReceived
 * always has one to call. Dispose cancels a pending pool request, releases this consumer from the
 * pool, and unsubscribes from the listener if one was obtained.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using CalneTia.ClientPool;
using CalneTia.Settings;
using CalneTia.Settings.ChannelSettings;

  [Guid("0538DFDB-F056-48B0-8F73-884E9165CB13")]
  [PluginHasSettings]
  [PluginGUILocalizedName("Plugins.Integration.Biostar2.PluginName")]
  internal class BiostarEventProcessor : EventProcessor
  {
    private BiostarEventListener _eventsClient;
    private BiostarChannelSettings _channelSettings;
    private bool _isInitialized;
    private CancellationTokenSource _cancellationTokenSource;
    private BiostarEventForwarder _eventForwarder;

    /// <summary>
    /// Because this is async void, no failure can reach the caller, so every exception is logged
    /// here. Cancellation caused by Dispose is logged only at debug level.
    /// </summary>
    public override async void Initialize(PluginSettings settings)
    {
      // Missing settings leave _isInitialized false, which makes Dispose do nothing.
      if (settings.generalSettings is null || settings.channelSpecificSettings is null)
      {
        AppLogger.Logger.LogError("An error occured while initialize Biostar plugin. Empty configuration..");
      }
      else
      {
        // The flag is set before the pool request so that Dispose still releases the consumer when
        // acquisition fails, is canceled or is still pending.
        _isInitialized = true;
        try
        {
          _cancellationTokenSource = new CancellationTokenSource();
          var generalSettings = (BiostarGeneralSettings)settings.generalSettings;
          _channelSettings = (BiostarChannelSettings)settings.channelSpecificSettings;
          _eventForwarder = new BiostarEventForwarder(GenerateEvent, _channelSettings.EventReceivingSettings);
          _eventsClient = await BiostarEventsClientPool.Instance.GetResourceAsync(generalSettings, _cancellationTokenSource.Token);
          _eventsClient.EventReceived += OnEventReceived;
          AppLogger.Logger.LogInfo($"Torvinix.Biostar event processor initialized. Current number of active consumers = {BiostarEventsClientPool.Instance.ConsumersCount}");
        }
        catch (OperationCanceledException exception)
        {
          AppLogger.Logger.LogDebugException(exception, "Biostar plugin was stopped while trying to initialize");
        }
        catch (Exception exception2)
        {
          AppLogger.Logger.LogException(exception2, "An error occured while initializing Biostar plugin");
        }
      }
    }

    public override PluginSettings EditSettings(PluginSettings value) => throw new NotImplementedException("SetSettings moved to IEventProcessorConfigurator");

    public override void Dispose()
    {
      if (!_isInitialized)
        return;
      _cancellationTokenSource?.Cancel();
      BiostarEventsClientPool.Instance.RemoveConsumer();
      // The listener is still null if Dispose ran before acquisition succeeded, so there is no
      // handler to remove.
      if (_eventsClient == null)
        return;
      _eventsClient.EventReceived -= OnEventReceived;
      AppLogger.Logger.LogDebug($"Torvinix.Biostar stopped event processor. Current number of active consumers = {BiostarEventsClientPool.Instance.ConsumersCount}");
    }

    private void OnEventReceived(
      object sender,
      AccessEvent eventArgs)
    {
      _eventForwarder.Forward(eventArgs);
    }
  }
