/*
 * Caches real-time camera channels by channel id behind one lock. Each channel is built from the
 * current common config, either on first request or on an explicit add, and is disposed on remove
 * or stop. Building a channel wires in a camera service and a command processor, chosen by the
 * channel's proxy and multicast settings. It then disables stream types according to the user's
 * group rights, the sound settings, the device registration and camera motion detection. Events
 * report creation, deletion, start and stop requests, and data changes, by channel id. On each
 * server config change, the old and new configs are compared to add or drop per-server info
 * channels and to restart channels whose server binding moved.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MacroscopSDK;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public class RealTimeChannelsManager : IService, IRtChannelsController, IRtChannelsProvider
{
    /// <summary>
    /// Config seen at the last change notification. It stays null until a config exists; in that
    /// case the next notification only stores the config and compares nothing.
    /// </summary>
    private CommonConfig _oldCommonConfig;

    private readonly ICommonConfigReader _commonConfigReader;

    private readonly ChannelsConfigReader _channelsConfigReader;

    /// <summary>
    /// Guards every access to _rtChannels. Channel construction in CreateRealTimeCameraChannel also
    /// runs while the lock is held, because AddRtChannel and GetRealTimeCameraChannel both call it
    /// inside the lock.
    /// </summary>
    private readonly object _lockRtfr = new object();

    /// <summary>
    /// Holds only channels that were actually built. Ids with no channel definition in the config
    /// never get an entry, so callers see null or a silent no-op instead.
    /// </summary>
    private readonly Dictionary<Guid, RealTimeCameraChannel> _rtChannels;

    /// <summary>
    /// All events carry the channel id. ChannelWasCreated may be raised while _lockRtfr is still
    /// held (from GetRealTimeCameraChannel); every other raise in this class happens after the lock
    /// is released.
    /// </summary>
    public event Action<Guid> ChannelWasCreated;

    public event Action<Guid> ChannelsWasDeleted;

    public event Action<Guid> ChannelTryToStartReceiveFrames;

    public event Action<Guid> ChannelTryToStopReceiveFrames;

    public event Action<Guid> ChannelDataChanged;

    public RealTimeChannelsManager(ICommonConfigReader commonConfigReader)
    {
        _commonConfigReader = commonConfigReader;
        _channelsConfigReader = new ChannelsConfigReader(commonConfigReader);
        // Subscribed before the initial read. When no config exists yet, the first notification is
        // what fills _oldCommonConfig.
        _commonConfigReader.ConfigOnServerChanged += CommonConfigReader_ConfigOnServerChanged;
        if (_commonConfigReader.ConfigExists)
        {
            _oldCommonConfig = _commonConfigReader.GetCommonConfig();
        }
        _rtChannels = new Dictionary<Guid, RealTimeCameraChannel>();
    }

    public bool IsRealTimeCameraChannelExist(Guid channelId)
    {
        lock (_lockRtfr)
        {
            return _rtChannels.ContainsKey(channelId);
        }
    }

    /// <summary>
    /// Creates the channel on first request and caches it. When the config has no such channel it
    /// returns null and stores nothing, so a later call tries again once the channel appears in the
    /// config.
    /// </summary>
    public RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
    {
        lock (_lockRtfr)
        {
            if (!_rtChannels.ContainsKey(channelId))
            {
                var newChannel = CreateRealTimeCameraChannel(channelId);
                if (newChannel == null)
                {
                    return null;
                }
                _rtChannels.Add(channelId, newChannel);
                ChannelWasCreated?.Invoke(channelId);
            }
            return _rtChannels[channelId];
        }
    }

    /// <summary>
    /// Copies the values under _lockRtfr, so adds or removes on another thread do not break the copy.
    /// </summary>
    public IEnumerable<RealTimeCameraChannel> GetAllRealTimeCameraChannels()
    {
        lock (_lockRtfr)
        {
            // The ReadOnlyCollection wrapper stops callers from adding or removing items through
            // the returned object.
            return new ReadOnlyCollection<RealTimeCameraChannel>(_rtChannels.Values.ToList());
        }
    }

    public void RemoveAllRtChannels()
    {
        // Runs before disposal, so ChannelDataChanged handlers get a last look at every channel
        // while it is still alive.
        ProcessIncomingRtChannelsOnceMoreTime();
        var channelsToRemove = new List<Guid>();
        lock (_lockRtfr)
        {
            foreach (var kvp in _rtChannels)
            {
                // A failing Dispose is only logged, and the channel is still counted as removed,
                // so one broken channel does not keep the rest in the map.
                try
                {
                    kvp.Value.Dispose();
                }
                catch (Exception ex)
                {
                    ErrorLogger.ReportException(ex, "RTCC->Dispose in BeforeClientClosed");
                }
                channelsToRemove.Add(kvp.Key);
            }
            // Cleared after the loop, because removing entries while the dictionary is being
            // enumerated would throw.
            _rtChannels.Clear();
        }
        // Deletion events are raised once per removed id, after the lock is released.
        foreach (var channelId in channelsToRemove)
        {
            ChannelsWasDeleted?.Invoke(channelId);
        }
    }

    /// <summary>
    /// Throws GardalorException for an unknown id.
    /// </summary>
    public void RemoveRtChannel(Guid channelId)
    {
        // ChannelsWasDeleted is raised once, after disposal.
        lock (_lockRtfr)
        {
            // An unknown id throws before anything changes; StopRtChannel wraps this exception in
            // its own.
            if (!_rtChannels.ContainsKey(channelId))
            {
                throw new GardalorException(string.Format("Попытка удалить не существующий на клиенте канал реального времени с идентификатором {0}.", channelId));
            }
            var channelToRemove = _rtChannels[channelId];
            // Removed from the map before Dispose. Even when Dispose throws, which is only logged,
            // the id is gone, and a second remove of it throws.
            _rtChannels.Remove(channelId);
            try
            {
                channelToRemove.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLogger.ReportException(ex, "RTCC->Dispose in BeforeClientClosed");
            }
        }
        ChannelsWasDeleted?.Invoke(channelId);
    }

    //можно кидать исключения только GardalorException в текущем потоке
    public void AddRtChannel(Guid channelId)
    {
        lock (_lockRtfr)
        {
            // A duplicate add throws rather than replacing or reusing the existing channel.
            if (_rtChannels.ContainsKey(channelId))
            {
                throw new GardalorException(string.Format("Попытка добавить на клиент канал реального времени {0} который уже существует.", channelId));
            }
            var newChannel = CreateRealTimeCameraChannel(channelId);
            // When the config has no channel definition, nothing is stored and ChannelWasCreated
            // is not raised, with no exception.
            if (newChannel == null)
            {
                return; //тк пустышка
            }
            _rtChannels.Add(channelId, newChannel);
        }
        ChannelWasCreated?.Invoke(channelId);
    }

    //можно кидать исключения только GardalorException в текущем потоке
    public void StartRtChannel(Guid channelId)
    {
        lock (_lockRtfr)
        {
            // Only existence is checked here; the channel itself is not touched, and any real work
            // is left to the ChannelTryToStartReceiveFrames handlers.
            if (!_rtChannels.ContainsKey(channelId))
            {
                throw new GardalorException(string.Format("Попытка запустить на клиене канал реального времени {0} которого не существует.", channelId));
            }
        }
        //теперь запуск имеет смысл только для установки EventReceiver
        ChannelTryToStartReceiveFrames?.Invoke(channelId);
    }

    /// <summary>
    /// Stopping removes and disposes the channel, and an unknown id surfaces as a GardalorException
    /// that wraps the original one. ChannelsWasDeleted fires before ChannelTryToStopReceiveFrames,
    /// so stop handlers find the channel already gone from the manager.
    /// </summary>
    public void StopRtChannel(Guid channelId)
    {
        try
        {
            RemoveRtChannel(channelId);
        }
        catch (GardalorException ex)
        {
            throw new GardalorException(string.Format("Ошибка при попытке остановить канал реального времени {0} на клиенте.", channelId), ex);
        }
        ChannelTryToStopReceiveFrames?.Invoke(channelId);
    }

    private RealTimeCameraChannel CreateRealTimeCameraChannel(Guid channelId)
    {
        // The definition is looked up in the current config on every call; a missing definition
        // yields null rather than an exception.
        var chDef = _commonConfigReader.GetCommonConfig().ChannelsConfig.GetChannel(channelId);
        if(chDef == null)
        {
            return null; //пустышка
        }
        var channel = new RealTimeCameraChannel(chDef.IsProxyEnabled, true);
        // This receiver is set on the channel. For non-proxy channels it is also handed to the IP
        // device command service of the command processor.
        var erForCommandProcessor = new ChannelEventReceiver(channelId, true);
        channel.EventReceiver = erForCommandProcessor;
        var generalConfigParamsReader = new GeneralConfigParamsReader(_commonConfigReader);
        var multiServerConfigReader = new MultiServerConfigReader(_commonConfigReader);
        // The camera service is built first, because the command processor takes its PTZ and
        // digital outputs controllers from it.
        var cameraService = CreateCameraServiceProvider(chDef, _channelsConfigReader, channel, generalConfigParamsReader, multiServerConfigReader);
        var commandProcessor = CreateCommandProcessor(chDef, erForCommandProcessor, cameraService);
        //с видимостью потоков соблюдены следующие договоренности:
        //доступ на запись к RealTimeCameraChannelBase.CommandProcessor, RealTimeCameraChannelBase.CameraService
        //ОБЯЗАТЕЛЬНО наступает до ProcessBackgroundEventsAndFrames для случаев:
        //1) Вместе с методом ProcessBackgroundEventsAndFrames используются события (event Action) - event виден в любом потоке (тот же RT)
        //2) Canvas добавляется в MainThread
        //3) Если вдруг при Intialize мы кинули GardalorException, то RealTimeCameraChannel.Dispose будет вызван в RT (тк MethodInvoker) и его Disconnect для нас "прозрачен" (выполняется до CommandProcessorThread.Start())
        channel.CommandProcessor = commandProcessor;
        channel.CameraService = cameraService;
        channel.ChannelId = channelId;
        channel.Name = chDef.Name;
        channel.ChDef = chDef;
        // Motion detection from the camera and external video are kept from starting on their own,
        // while output sound is disabled altogether.
        channel.DisableAutoStart(ChannelStreamTypes.CamMotionDetection);
        channel.DisableAutoStart(ChannelStreamTypes.ExternalVideo);
        channel.DisableStreamType(ChannelStreamTypes.SoundOutputStream); //пока нет поддержки от core
        // The main and post-processing main streams are disabled only when a current user and
        // group exist and the group cannot receive the main stream. A missing user or group leaves
        // both streams on.
        if (NetworkProtocolProvider.CurrentUser != null && NetworkProtocolProvider.CurrentUser.Group != null && !NetworkProtocolProvider.CurrentUser.Group.CanReceiveMainStream) //и для пользователей, не имеющих разрешения на видеопоток
        {
            channel.DisableStreamType(ChannelStreamTypes.MainStream);
            channel.DisableAutoStart(ChannelStreamTypes.MainStream);
            channel.DisableStreamType(ChannelStreamTypes.PostProcessingMainStream);
            channel.DisableAutoStart(ChannelStreamTypes.PostProcessingMainStream);
        }
        //проверки для звкового потока отдельно
        foreach (StreamTypes singleStreamType in Enum.GetValues(typeof(StreamTypes)))
        {
            var chSoundOutputStreamType = singleStreamType.ToSoundChannelStreamType();
            if (!chDef.IsSoundOn)
            {
                channel.DisableStreamType(chSoundOutputStreamType);
                continue;
            }
            var streamSettings = chDef.StreamsSettings[singleStreamType];
            MediaStream_RegInfo mediaInfo;
            if (ClientPluginRegistry.GetInstance().RtfrReferences[chDef.DevTypeId].TryGetValue(streamSettings.Parameters.StreamFormat, out mediaInfo)
                && (mediaInfo.Capabilities.SupportedStreamTypes & chSoundOutputStreamType) == 0)
            {
                channel.DisableStreamType(chSoundOutputStreamType);
            }
        }
        if (!chDef.IsCamMDEnabled)
        {
            channel.DisableStreamType(ChannelStreamTypes.CamMotionDetection);
        }
        return channel;
    }

    /// <summary>
    /// Picks the camera service by channel mode. A proxy channel with multicast gets a multi-server
    /// sub-stream selector and is marked multicast. A proxy channel without multicast gets a proxy
    /// service. A direct channel gets a service built by the plugin registry. The stream settings
    /// provider is used only on the multicast path.
    /// </summary>
    private static ICameraServiceProvider CreateCameraServiceProvider(SecChannel chDef,
        IChannelsConfigReader channelsConfigReader, RealTimeCameraChannel channel, IGeneralConfigParamsReader generalConfigParams,
        IMultiServerConfigReader multiServerConfigReader)
    {
        var cameraStreamSettingsProvider = new CameraStreams.CameraStreamSettingsProvider(channelsConfigReader);
        if (chDef.IsProxyEnabled)
        {
            var isMulticast = chDef.MulticastEnabled;
            var proxyConnectionParameters = channelsConfigReader.ExtractProxyConnectionParameters(chDef.Id);
            if (isMulticast)
            {
                var cameraService = new MultiServerSubStreamSelector(channelsConfigReader.ServerForChannelResolver, multiServerConfigReader, cameraStreamSettingsProvider, proxyConnectionParameters, chDef.ExtractSubStreamParameters());
                channel.IsMulticast = true;
                return cameraService;
            }
            else
            {
                var cameraService = new ProxyCameraService(channelsConfigReader.ServerForChannelResolver, multiServerConfigReader, proxyConnectionParameters, chDef.ExtractSubStreamParameters());
                return cameraService;
            }
        }
        else
        {
            var cameraService = ClientPluginRegistry.GetInstance().ConstructCameraService(chDef);
            return cameraService;
        }
    }

    private void CommonConfigReader_ConfigOnServerChanged()
    {
        // On the first notification without a prior config, the new config is only recorded, since
        // there is nothing to compare it with.
        if (_oldCommonConfig == null)
        {
            _oldCommonConfig = _commonConfigReader.GetCommonConfig();
            return;
        }

        var newCommonConfig = _commonConfigReader.GetCommonConfig();
        // Binding changes are taken from the old and new configs before any info channel is
        // touched. Info channels are then removed for servers that disappeared and created for
        // servers that were added. Only after that are the moved channels restarted.
        var replacedChannelServersDictionary = FindReplacedChannelsAndTheirNewServers(_oldCommonConfig, newCommonConfig);
        RemoveUnnecessaryInfoChannels(_oldCommonConfig, newCommonConfig);
        EstablishNecessaryInfoChannels(_oldCommonConfig, newCommonConfig);
        foreach (var replacementInfoElement in replacedChannelServersDictionary)
        {
            // Only channels already held are restarted; GetRealTimeCameraChannel would create
            // the others.
            var rtChannel = IsRealTimeCameraChannelExist(replacementInfoElement.Key) ? GetRealTimeCameraChannel(replacementInfoElement.Key) : null;
            if (rtChannel != null)
            {
                // Frame reception and the event receiver are each fully stopped and started again
                // after the binding change.
                rtChannel.FullStopReceivingFrames();
                rtChannel.FullStartReceivingFrames();
                rtChannel.EventReceiver.Stop();
                rtChannel.EventReceiver.Start();
            }
            // The info channel is reconnected for every moved channel, whether or not a real-time
            // channel is held for it.
            InfoChannel.GetForChannel(replacementInfoElement.Key).Reconnect();
        }
        // Stored last, so if anything above throws, the next notification compares against the
        // older config again.
        _oldCommonConfig = newCommonConfig;
    }

    /// <summary>
    /// Compares server bindings for channels present in the old config; a channel absent from the
    /// new config is skipped.
    /// </summary>
    private static Dictionary<Guid, SecServer> FindReplacedChannelsAndTheirNewServers(CommonConfig commonConfigOld, CommonConfig commonConfigNew)
    {
        // Example: channel A bound to server S1 in the old config and to S2 in the new one gives
        // the entry A → S2, with the server object taken from the new config. Channels that exist
        // only in the new config are not checked.
        var replacedChannelServersDictionary = new Dictionary<Guid, SecServer>();
        foreach (var ch in commonConfigOld.ChannelsConfig.SecChannels)
        {
            if (commonConfigNew.ChannelsConfig.GetChannel(ch.Id) == null)
            {
                continue;
            }
            if (commonConfigOld.ChannelsBindings[ch.Id].ServerId != commonConfigNew.ChannelsBindings[ch.Id].ServerId)
            {
                replacedChannelServersDictionary.Add(ch.Id, commonConfigNew.GetServer(commonConfigNew.ChannelsBindings[ch.Id].ServerId));
            }
        }
        return replacedChannelServersDictionary;
    }

    private static void EstablishNecessaryInfoChannels(CommonConfig commonConfigOld, CommonConfig commonConfigNew)
    {
        // Servers whose id is absent from the old config get a new info channel, built from the
        // new config.
        foreach (var newServer in commonConfigNew.Servers)
        {
            if (commonConfigOld.GetServerOrNull(newServer.Id) == null)
            {
                InfoChannel.EstablishInfoChannelForServer(newServer.Id, commonConfigNew, AuthInfo.CreateFromStrings("root", ""));
            }
        }
    }

    private static void RemoveUnnecessaryInfoChannels(CommonConfig commonConfigOld, CommonConfig commonConfigNew)
    {
        // Servers missing from the new config lose their info channel.
        foreach (var oldServer in commonConfigOld.Servers)
        {
            if (commonConfigNew.GetServer(oldServer.Id) == null)
            {
                InfoChannel.RemoveInfoChannelForServer(oldServer.Id);
            }
        }
    }

    private CommandProcessor CreateCommandProcessor(SecChannel chDef, ChannelEventReceiver er, ICameraServiceProvider cameraService)
    {
        CommandProcessor commandProcessor;
        // Proxy channels get a ProxyCommandProcessor and ignore the event receiver and camera
        // service. Direct channels route IP device commands through the server: the PTZ
        // controller, together with tours and stream settings, is attached only for PTZ channels,
        // and digital outputs only when IO processing is on.
        if (chDef.IsProxyEnabled)
        {
            commandProcessor = new ProxyCommandProcessor(NetworkProtocolProvider.CurrentUser.GetAuthInfo(), _channelsConfigReader);
        }
        else
        {
            var ipDeviceCommandProcessor = new ServerRoutingCommandProcessor(NetworkProtocolProvider.CurrentUser.GetAuthInfo(), _channelsConfigReader);
            ipDeviceCommandProcessor.IpDeviceCommandsService.EventReceiver = er;
            if (chDef.IsPTZ)
            {
                ipDeviceCommandProcessor.IpDeviceCommandsService.SetPtzController(cameraService.GetPtzController(), chDef.PTZTours, chDef.StreamsSettings);
            }
            if (chDef.IsIOProcessingOn)
            {
                ipDeviceCommandProcessor.IpDeviceCommandsService.SetDigitalOutputsController(cameraService.GetDigitalOutputsController());
            }
            commandProcessor = ipDeviceCommandProcessor;
        }
        return commandProcessor;
    }

    //даем время изменениям RealTimeCameraChannel на клиенте распространиться на UI
    private void ProcessIncomingRtChannelsOnceMoreTime() //можно было бы сделать это более централизованно, но UI в основной момент использования (проигрывание RT каналов) не предполагает обработку событий с моделью
    {
        // Ids are copied while the lock is held and the events are raised after it is released, so
        // handlers can call back into the manager.
        var channelIds = new List<Guid>();
        lock (_lockRtfr)
        {
            if (_rtChannels.Values.Any())
            {
                channelIds.AddRange(_rtChannels.Values.Select(channel => channel.ChannelId));
            }
        }
        foreach (var channel in channelIds)
        {
            ChannelDataChanged?.Invoke(channel);
        }
    }
}
