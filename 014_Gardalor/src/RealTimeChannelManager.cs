/*
 * Builds, starts, stops and removes the server's real-time camera channels and keeps them in a map
 * keyed by channel id. A channel is created from its stored configuration together with an event
 * receiver, a command processor and a channel analyser, and its streams are wired to the
 * analyser's archive, motion-detection and sound queues. Every read or write of the map holds the
 * local lock and then runs inside the configuration controller's synchronized block. Start and
 * stop take separate paths for reserved channels and for a replication server, and each lifecycle
 * step raises its matching event after the work is done.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using GardalorServer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

internal class RealTimeChannelManager
    : Gardalor.IService,
      Gardalor.RealTimeFrameProviding.IRtChannelsProvider,
      Gardalor.RealTimeFrameProviding.IRtChannelsController
{
    /// <summary>
    /// Raised by AddChannelInServer only after InitOneChannel returns without an exception.
    /// </summary>
    public event Action<Guid> ChannelInitialized;
    public event Action<Guid> ChannelRemoved; //on channel removed
    public event Action<Guid> ChannelStopped; //channel after close
    public event Action<Guid> ChannelStarted; //on channel after open

    // The controller's events (the ONVIF server's event listener) are ChannelStarted and ChannelRemoved.
    event Action<Guid> Gardalor.RealTimeFrameProviding.IRtChannelsController.RtChannelStarted
    {
        // A handler added through the controller interface goes straight into ChannelStarted. It
        // therefore fires on every ChannelStarted raise, including the replication path of
        // StartRtChannel.
        add { ChannelStarted += value; }
        remove { ChannelStarted -= value; }
    }

    event Action<Guid> Gardalor.RealTimeFrameProviding.IRtChannelsController.RtChannelRemoved
    {
        // Forwards to ChannelRemoved in the same way, so it fires once per id removed by
        // RemoveRtChannel and RemoveAllRtChannels.
        add { ChannelRemoved += value; }
        remove { ChannelRemoved -= value; }
    }

    private readonly ICommonConfigController _commonConfigController;
    private readonly IChannelBindingSource _frameDecodingService;
    private readonly IAnalyserHost _channelAnalysersController;
    private readonly ServerStateHolder _serverStatesManager;
    private readonly ReservingService _reservingLogic;
    private readonly IPluginSettings _pushSubsystem;
    private readonly IChannelsConfigReader _channelsConfigReader;
    /// <summary>
    /// Holds only channels built on a non-replication server, because InitOneChannel returns before
    /// storing the channel when IsReplicationServer is true.
    /// </summary>
    private readonly Dictionary<Guid, RealTimeCameraChannel> _rtChannels;

    /// <summary>
    /// Every access to _rtChannels takes this lock first and then enters SynchronizedBlock. Keep
    /// that order in any new code that touches the map.
    /// </summary>
    readonly object _syncRoot = new object();
    
    public RealTimeChannelManager(
        ICommonConfigController commonConfigController,
        IChannelBindingSource frameDecodingService,
        IAnalyserHost channelAnalysersController,
        ServerStateHolder serverStatesManager,
        ReservingService reservingLogic,
        IPluginSettings pushSubsystem)
    {
        // Each dependency is checked, and the first null one throws ArgumentNullException naming
        // that parameter.
        if (commonConfigController == null)
            throw new ArgumentNullException("commonConfigController");
        if (frameDecodingService == null)
            throw new ArgumentNullException("frameDecodingService");
        if (channelAnalysersController == null)
            throw new ArgumentNullException("channelAnalysersController");
        if (serverStatesManager == null)
            throw new ArgumentNullException("serverStatesManager");
        if (reservingLogic == null)
            throw new ArgumentNullException("reservingLogic");
        if (pushSubsystem == null)
            throw new ArgumentNullException("pushSubsystem");

        _commonConfigController = commonConfigController;
        _frameDecodingService = frameDecodingService;
        _channelAnalysersController = channelAnalysersController;
        _serverStatesManager = serverStatesManager;
        _reservingLogic = reservingLogic;
        _pushSubsystem = pushSubsystem;
        // The reader is built over the same config controller, so channel lookups see the same
        // configuration that SynchronizedBlock guards.
        _channelsConfigReader = new ChannelsConfigReader(commonConfigController);
        _rtChannels = new Dictionary<Guid, RealTimeCameraChannel>();
    }

    /// <summary>
    /// Checks is a camera exist for specified channelId
    /// </summary>
    public bool IsRealTimeCameraChannelExist(Guid channelId)
    {
        lock (_syncRoot)
        {
            var result = false;
            // The lambda assigns the captured result. Its value is read only after
            // SynchronizedBlock returns, so the code relies on the action having run by then.
            Action synchronizedAction = () => result = _rtChannels.ContainsKey(channelId);
            _commonConfigController.SynchronizedBlock(synchronizedAction);
            return result;
        }
    }

    /// <summary>
    /// Provides realtime camera channel for specified channelId
    /// </summary>
    public RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
    {
        lock (_syncRoot)
        {
            RealTimeCameraChannel foundedChannel = null;
            Action synchronizedAction = () =>
            {
                // Returns null when the id is absent instead of throwing, so callers must check
                // the result.
                if (_rtChannels.ContainsKey(channelId))
                    foundedChannel = _rtChannels[channelId];
            };
            _commonConfigController.SynchronizedBlock(synchronizedAction);
            return foundedChannel;
        }
    }

    /// <summary>
    /// Provides list of RealTimeCameraChannels
    /// </summary>
    public IEnumerable<RealTimeCameraChannel> GetAllRealTimeCameraChannels()
    {
        lock (_syncRoot)
        {
            ReadOnlyCollection<RealTimeCameraChannel> result = null;
            Action synchronizedAction = () =>
                result = new ReadOnlyCollection<RealTimeCameraChannel>(_rtChannels.Values.ToList());
            _commonConfigController.SynchronizedBlock(synchronizedAction);
            return result;
        }
    }

    /// <summary>
    /// Removes the realtime camera channel
    /// </summary>
    public void RemoveRtChannel(Guid channelId)
    {
        // An unknown id throws before any analyser or channel state is touched.
        if (!IsRealTimeCameraChannelExist(channelId))
            throw new GardalorException(string.Format("Realtime channel {0} does not exist", channelId));
        // The analyser is stopped before the lock is taken, so this call runs outside both the
        // local lock and the synchronized block.
        if (((IChannelAnalysers)_channelAnalysersController).HasAnalyser(channelId))
            _channelAnalysersController.StopChannel(channelId);
        lock (_syncRoot)
        {
            Action synchronizedAction = () =>
            {
                var channel = _rtChannels[channelId];
                // Stops events and frames and disposes the channel before removing its map entry.
                // A failed Dispose is logged there, so the entry is still removed.
                SaveDisposeChannel(channel);
                _rtChannels.Remove(channelId);
            };
            _commonConfigController.SynchronizedBlock(synchronizedAction);
        }

        // Raised after the lock is released, so handlers can call back into this manager without
        // already holding its locks.
        if (ChannelRemoved != null)
            ChannelRemoved(channelId);
    }

    /// <summary>
    /// Removes all realtime camera channles
    /// </summary>
    public void RemoveAllRtChannels()
    {
        // Ids are collected inside the lock so that the ChannelRemoved events can be raised after
        // it is released.
        var removedChannelIds = new List<Guid>();
        lock (_syncRoot)
        {
            Action synchronizedAction = () =>
            {
                // Iterates over a copied list because entries are removed from the dictionary
                // inside the loop.
                foreach (var channel in _rtChannels.Values.ToList())
                {
                    if (((IChannelAnalysers)_channelAnalysersController).HasAnalyser(channel.ChannelId))
                        _channelAnalysersController.StopChannel(channel.ChannelId);
                    SaveDisposeChannel(channel);
                    _rtChannels.Remove(channel.ChannelId);
                    removedChannelIds.Add(channel.ChannelId);
                }

                _rtChannels.Clear();
            };
            _commonConfigController.SynchronizedBlock(synchronizedAction);
        }


        // Raised once per removed id in map order. If nothing subscribes at this point, the
        // collected ids are dropped without any event.
        if (ChannelRemoved != null)
            foreach (var channelId in removedChannelIds)
                ChannelRemoved(channelId);
    }

    public void AddRtChannel(Guid channelId)
    {
        // Public additions always use the Default channel type. Reserved channels come only
        // through AddChannelInServer.
        AddChannelInServer(channelId, ChannelInServerType.Default);
    }

    public void StartRtChannel(Guid channelId)
    {
        // A replication server keeps no entry in _rtChannels. Starting therefore only resumes the
        // idle analyser and raises ChannelStarted.
        if (IsReplicationServer)
        {
            try
            {
                ((IChannelAnalysers)_channelAnalysersController).FindIdleAnalyser(channelId).StartAllProcessing();
            }
            catch (GardalorException ex)
            {
                ErrorLogger.LogException(ex, "Start processing analytics events failed");
                // The original exception is logged first, and then a new exception carrying only
                // the channel id is thrown.
                throw new GardalorException(string.Format("Error during start of channel {0}", channelId));
            }

            if (ChannelStarted != null)
                ChannelStarted(channelId);

            return;
        }
        var cDef = _channelsConfigReader.FindChannelConfig(channelId);
        // Both a configuration entry and a registered channel are required. For example, an id
        // that is configured but was never added fails here.
        if (cDef == null || !IsRealTimeCameraChannelExist(cDef.ChDef.Id))
        {
            ErrorLogger.LogError("Can't start realTime camera for Camera Definition");
            throw new GardalorException(string.Format("Can't start realtime channel {0}", channelId));
        }

        var chDef = cDef.ChDef;
        var rtChannel = GetRealTimeCameraChannel(channelId);
        ChannelAnalyser channelAnalyser;
        // A stopped analyser marks a reserved channel. It is started only when the reserving logic
        // agrees, and a false result returns quietly without raising ChannelStarted.
        if (((IChannelAnalysers)_channelAnalysersController).IsChannelStopped(channelId))
        {
            if (!_reservingLogic.StartReserveUnavailableServers(channelId))
                return;

            channelAnalyser = ((IChannelAnalysers)_channelAnalysersController).FindChannelAnalyser(channelId);
        }
        else
        {
            channelAnalyser = ((IChannelAnalysers)_channelAnalysersController).FindActiveAnalyser(channelId);
        }

        channelAnalyser.StartAllProcessing();

        rtChannel.StartEventsProcessing();
        // Auto-start is switched back on for the streams that InitOneChannel disabled. The streams
        // then start when a consumer asks for them rather than immediately.
        rtChannel.EnableAutoStart(ChannelStreamTypes.SubStreamA);
        rtChannel.EnableAutoStart(ChannelStreamTypes.SubStreamB);
        if (chDef.IsSoundOn)
        {
            rtChannel.EnableAutoStart(ChannelStreamTypes.SoundMainStream);
            rtChannel.EnableAutoStart(ChannelStreamTypes.SoundAltStream);
        }

        // Camera-side motion and IO streams are either started now or disabled outright, depending
        // on the channel definition.
        if (chDef.IsCamMDEnabled)
            rtChannel.StartReceivingFrames(ChannelStreamTypes.MdStream);
        else
            rtChannel.DisableStreamType(ChannelStreamTypes.MdStream);

        if (chDef.IsIOProcessingOn)
            rtChannel.StartReceivingFrames(ChannelStreamTypes.IO);
        else
            rtChannel.DisableStreamType(ChannelStreamTypes.IO);

        if (ChannelStarted != null)
            ChannelStarted(channelId);
    }

    public void StopRtChannel(Guid channelId)
    {
        var cDef = _channelsConfigReader.FindChannelConfig(channelId);
        // Uses the same guard as StartRtChannel, so stopping an unregistered channel throws
        // instead of doing nothing.
        if (cDef == null || !IsRealTimeCameraChannelExist(cDef.ChDef.Id))
        {
            ErrorLogger.LogError("Stop realTime camera for Camera Definition");
            throw new GardalorException(string.Format("Can't stop realtime channel {0}", channelId));
        }

        var rtChannel = GetRealTimeCameraChannel(channelId);
        // The stopped-analyser state decides both which analyser is fetched and which stop call is
        // used. This mirrors the branch in StartRtChannel.
        var isReservedChannel = ((IChannelAnalysers)_channelAnalysersController).IsChannelStopped(channelId);
        var chAnalyser = isReservedChannel
            ? ((IChannelAnalysers)_channelAnalysersController).FindChannelAnalyser(channelId)
            : ((IChannelAnalysers)_channelAnalysersController).FindActiveAnalyser(channelId);
        // The channel's events and frames are stopped before the analyser, so no frames are pushed
        // into the analyser while it stops.
        rtChannel.StopEventsProcessing();
        rtChannel.FullStopReceivingFrames();

        if (isReservedChannel)
            chAnalyser.StopReservedProcessing();
        else
            chAnalyser.StopAllProcessing();

        if (ChannelStopped != null)
            ChannelStopped(channelId);
    }

    /// <summary>
    /// Add new realtime camera channel.
    /// </summary>
    /// <param name="channelId"> Id of realtime camera channel</param>
    /// <param name="channelType">Type of live channel</param>
    internal void AddChannelInServer(Guid channelId, ChannelInServerType channelType)
    {
        var cDef = _channelsConfigReader.FindChannelConfig(channelId);
        // A missing configuration throws directly, without the wrapping used below.
        if (cDef == null)
            throw new GardalorException(string.Format("Channel {0} was not found", channelId));

        try
        {
            InitOneChannel(
                cDef.ChDef,
                channelType == ChannelInServerType.Reserved);
        }
        catch (Exception ex)
        {
            // Any failure during initialization is rethrown with the channel id and type, and the
            // original exception is kept as the inner exception.
            throw new GardalorException(
                string.Format("Can't add realtime channel {0} as {1}", channelId, channelType),
                ex);
        }

        // Not raised when InitOneChannel fails, because the exception leaves the method first.
        if (ChannelInitialized != null)
            ChannelInitialized(channelId);
    }

    private void InitOneChannel(SecChannel chDef, bool isReservedChannel)
    {
        var channel = new RealTimeCameraChannel(true, true);
        // The event receiver is started first. The command processor, the channel and the analyser
        // below all share this one receiver instance.
        var eventReceiver = new ServerEventReceiver(chDef.Id);
        eventReceiver.Start();

        var cp = new ServerCommandProcessor(channel);
        cp.IpDeviceCommandsService.EventReceiver = eventReceiver;

        // On a replication server the channel gets no camera service, definition or id. It only
        // serves to build the command processor and the analyser.
        if (!IsReplicationServer)
        {
            channel.EventHandlers = chDef.EventHandlers;
            ICameraServiceProvider cameraService;

            // Devices of the push type checked here get a push stream provider built from
            // connection and substream parameters. Every other device gets its camera service from
            // the device registry.
            if (chDef.PushDeviceTypes == PushTypes.PushAvigilon)
                cameraService = new PushStreamProvider(_channelsConfigReader.ServerForChannelResolver, _pushSubsystem, chDef.ExtractConnectionParameters(), chDef.ExtractSubStreamParameters());
            else
                cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);

            channel.CameraService = cameraService;
            channel.ChDef = chDef;
            channel.EventReceiver = eventReceiver;
            channel.CommandProcessor = cp;
            channel.ChannelId = chDef.Id;
            channel.Name = chDef.Name;
            if (chDef.IsPTZ)
            {
                var camProvider = channel.CameraService;
                var ptzController = camProvider.GetPtzController();
                var tours = chDef.PTZTours;
                cp.IpDeviceCommandsService.SetPtzController(ptzController, tours, chDef.MainStreamRotationMode, chDef.AltStreamRotationMode);
            }

            if (chDef.IsIOProcessingOn)
            {
                var camProvider = channel.CameraService;
                var digitalOutputsController = camProvider.GetDigitalOutputsController();
                cp.IpDeviceCommandsService.SetDigitalOutputController(digitalOutputsController);
            }

            // The update flag is set only when the device type is registered and its capability
            // flags include AgeCommand. Otherwise the flag keeps its default value.
            if (PluginFactory.GetDeviceRegistry().Capabilities.TryGetValue(chDef.DevTypeId, out DevType_RegInfo info))
                channel.IsUpdateCapabilitiesEnabled = ((info.Capabilities & DevType_Capabilities.AgeCommand) != 0);
        }
        // Later assignments win. For example, a reserved channel on a replication server ends up
        // as Replication.
        ChannelInServerType channelInServerType = ChannelInServerType.Default;
        if (isReservedChannel) channelInServerType = ChannelInServerType.Reserved;
        if (IsReplicationServer) channelInServerType = ChannelInServerType.Replication;

        ChannelAnalyser chAnalyser = _channelAnalysersController.CreateAndAddChannelAnalyser(chDef.Id, eventReceiver, channelInServerType);
        // Without an alternative stream, both archiving and analysis are forced onto the main
        // stream. This changes the shared channel definition and runs before the replication
        // return.
        if (!chDef.UseAlternativeStream)
        {
            chDef.ArchiveStreamType = StreamTypes.MainStream;
            chDef.AnalyseStreamType = StreamTypes.MainStream;
        }

        if (IsReplicationServer)
            return;

        channel.ArchiveConroller = chAnalyser.GetArchiveController();

        // Auto-start is turned off here, so the streams stay idle until StartRtChannel turns it
        // back on.
        channel.DisableAutoStart(ChannelStreamTypes.SubStreamA);
        channel.DisableAutoStart(ChannelStreamTypes.SubStreamB);
        channel.DisableAutoStart(ChannelStreamTypes.SoundMainStream);

        channel.DisableAutoStart(ChannelStreamTypes.IO);
        channel.DisableAutoStart(ChannelStreamTypes.MdStream);
        channel.DisableAutoStart(ChannelStreamTypes.SubStreamC);

        // Server-side motion detection runs only when the detector is enabled and the camera's own
        // motion detection is off. For example, with both enabled, isMdOn is false and
        // StartRtChannel starts the camera's motion stream instead.
        var isMdOn = chDef.IsMotionDetectorEnabled && !chDef.IsCamMDEnabled;
        var chSubStreamCTools = chAnalyser.GetChannelStreams();

        if (chDef.ArchiveEnabled)
        {
            // The main archive queue is attached when main is the archive stream or switching is
            // allowed. For example, with AltStream, switching not allowed and an alternative
            // stream present, only SubStreamB is attached.
            if (chDef.ArchiveStreamType == StreamTypes.MainStream || chDef.AllowChangeArchiveStream)
                channel.AttachFrameQueue(ChannelStreamTypes.SubStreamA, chSubStreamCTools.GetMainArchiveQueueId(), chSubStreamCTools.MainArchVideoFrameQueue);
            if (chDef.UseAlternativeStream)
            {
                if (chDef.ArchiveStreamType == StreamTypes.AltStream || chDef.AllowChangeArchiveStream)
                    channel.AttachFrameQueue(ChannelStreamTypes.SubStreamB, chSubStreamCTools.GetAltArchiveQueueId(), chSubStreamCTools.AltArchVideoFrameQueue);
            }
        }

        if (isMdOn)
        {
            var motDetRequest = new IFrameSubscriber(
                chAnalyser.MotionDetectionQueueId,
                VideoRequiredTypes.Motion | VideoRequiredTypes.Scene,
                chAnalyser.MotionDecodingRequest.EstimatedSourceFrameRate);
            motDetRequest.DecodingSettings.AdditionalDecodingInfo = chDef.GetAdditionalDecodingInfo();
            ChannelAnalyser.RegisterVideoRequest(motDetRequest, chAnalyser.MotionDecodingRequest);
            IRawFramesProvider decRaw = channel;
            // A reserved channel gives the decoder a proxy instead of the channel itself as its
            // raw frame source.
            if (isReservedChannel)
                decRaw = new RawFramesProviderProxy(channel);

            // The distributor decodes the stream chosen for analysis: SubStreamA for the main
            // stream, otherwise SubStreamB.
            chAnalyser.MotionDetectionCollector = _frameDecodingService
                .CreateCpuSyncDistributor(decRaw, chDef.AnalyseStreamType == StreamTypes.MainStream ? ChannelStreamTypes.SubStreamA : ChannelStreamTypes.SubStreamB, motDetRequest);
        }

        // Sound is set up only when the device type lists the main stream's format. If that format
        // is absent, neither sound stream is configured here.
        if (chDef.IsSoundOn &&
            PluginFactory.GetDeviceRegistry().RtfrReferences[chDef.DevTypeId].ContainsKey(chDef.MainStreamSettings.StreamFormat))
        {
            var streamCaps = (PluginFactory.GetDeviceRegistry().RtfrReferences[chDef.DevTypeId][chDef.MainStreamSettings.StreamFormat].Capabilities);

            var soundRequest = new IFrameSubscriber(
                chAnalyser.SoundProcessor.Id,
                VideoRequiredTypes.None,
                1);
            soundRequest.DecodingSettings.AdditionalDecodingInfo = chDef.GetAdditionalDecodingInfo();
            // This tests the SoundMainStream bit in the format's supported stream types. A nonzero
            // result means the main stream carries sound.
            if (((long)streamCaps.SupportedStreamTypes & (long)ChannelStreamTypes.SoundMainStream) != 0)
            {
                // Sound frames go to the analyser's sound queue only when archiving or motion
                // detection is on. The asynchronous distributor below feeds the sound processor in
                // either case.
                if (chDef.ArchiveEnabled || isMdOn)
                    channel.AttachFrameQueue(ChannelStreamTypes.SoundMainStream, chAnalyser.Id, chAnalyser.SoundFrameQueue);

                var frameHandler = _frameDecodingService.CreateCpuAsyncDistributor(channel, ChannelStreamTypes.SoundMainStream, soundRequest);
                chAnalyser.SoundProcessor.AddProcessingFrameHandler(frameHandler);
            }
            else
            {
                // When the main stream has no sound, main sound is disabled and the alternative
                // stream's format is checked for the SoundAltStream bit.
                channel.DisableStreamType(ChannelStreamTypes.SoundMainStream);
                if (PluginFactory.GetDeviceRegistry().RtfrReferences[chDef.DevTypeId].ContainsKey(chDef.AlternativeStreamSettings.StreamFormat))
                {
                    if (((long)PluginFactory.GetDeviceRegistry().RtfrReferences[chDef.DevTypeId][chDef.AlternativeStreamSettings.StreamFormat].Capabilities.SupportedStreamTypes & (long)ChannelStreamTypes.SoundAltStream) != 0)
                    {
                        if (chDef.ArchiveEnabled || isMdOn)
                            channel.AttachFrameQueue(ChannelStreamTypes.SoundAltStream, chAnalyser.Id, chAnalyser.SoundFrameQueue);

                        var frameHandler = _frameDecodingService.CreateCpuAsyncDistributor(channel, ChannelStreamTypes.SoundAltStream, soundRequest);
                        chAnalyser.SoundProcessor.AddProcessingFrameHandler(frameHandler);
                    }
                    else
                        channel.DisableStreamType(ChannelStreamTypes.SoundAltStream);
                }
            }
        }

        channel.AttachEventQueue(chAnalyser.Id, chAnalyser.EventQueue);

        // Event processors no longer listed in the definition are detached before the current list
        // is attached.
        channel.DetachNotActiveEventProcessors(chDef.AttachedEventProcessors);
        foreach (var procId in chDef.AttachedEventProcessors)
        {
            PluginSettings settings;
            // Both fields are set to null first, so a failed deserialization leaves null for any
            // settings part that was not read yet. The processor is still attached.
            settings.channelSpecificSettings = null;
            settings.generalSettings = null;
            try
            {
                byte[] bytes;
                if (chDef.EventProcessorsSettings.TryGetValue(procId, out bytes))
                    settings.channelSpecificSettings = BinarySerializer.Deserialize3(bytes);
                if (_commonConfigController.GetCommonConfig().PluginSettings.TryGetValue(procId, out bytes))
                    settings.generalSettings = BinarySerializer.Deserialize3(bytes);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogException(ex, "EventProcessorsSettings deserialization failed");
            }

            channel.AttachEventProcessor(procId, settings);
        }

        // When the id is already in the map, the existing entry is removed through
        // RemoveRtChannel, which also raises ChannelRemoved. The new channel is not stored on this
        // branch.
        if (IsRealTimeCameraChannelExist(chDef.Id))
        {
            ErrorLogger.LogError("Error during attempt to add duplicated channels");
            RemoveRtChannel(chDef.Id);
        }
        else
        {
            lock (_syncRoot)
            {
                Action synchronizedAction = () => _rtChannels[chDef.Id] = channel;
                _commonConfigController.SynchronizedBlock(synchronizedAction);
            }
        }

        // The PTZ service is set up after the channel is stored, so any resumed tour runs on a
        // channel that is already registered.
        if (chDef.IsPTZ)
        {
            var ptzService = cp.IpDeviceCommandsService.GetPtzService();
            InitializePtzServiceFrom(ptzService, chDef);
        }
    }

    private void InitializePtzServiceFrom(IPtzService ptzService, SecChannel chDef)
    {
        // Resumes a saved tour only if its id is still among the channel's configured tours. For
        // example, ActiveTourId X with LastTourPosition 3 calls StartTour(X, 3), while a tour that
        // has been deleted leaves the saved state unchanged.
        _serverStatesManager.RunWithAccess(ServerStateAccess.Read, () =>
        {
            var serverState = _serverStatesManager.GetSaveableState();
            var analyserState = serverState.GetChannelAnalyserState(chDef.Id);

            if (analyserState.ActiveTourId != Guid.Empty)
            {
                var tour = chDef.PTZTours.FirstOrDefault(x => x.Id == analyserState.ActiveTourId);
                if (tour != null)
                    ptzService.StartTour(tour, analyserState.LastTourPosition);
            }
        });

        // The handlers keep the saved state current. A start records the tour id, each position
        // update records the position, and a stop resets both to Guid.Empty and 0.
        ptzService.TourStarted += (s, a) =>
        {
            _serverStatesManager.RunWithAccess(ServerStateAccess.Write, () =>
            {
                var serverState = _serverStatesManager.GetSaveableState();
                var analyserState = serverState.GetChannelAnalyserState(chDef.Id);
                analyserState.ActiveTourId = a.Value.Id;
            });
        };

        ptzService.TourPositionUpdated += (s, a) =>
        {
            _serverStatesManager.RunWithAccess(ServerStateAccess.Write, () =>
            {
                var serverState = _serverStatesManager.GetSaveableState();
                var analyserState = serverState.GetChannelAnalyserState(chDef.Id);
                analyserState.LastTourPosition = a.Value;
            });
        };

        ptzService.TourStopped += (s, a) =>
        {
            _serverStatesManager.RunWithAccess(ServerStateAccess.Write, () =>
            {
                var serverState = _serverStatesManager.GetSaveableState();
                var analyserState = serverState.GetChannelAnalyserState(chDef.Id);
                analyserState.ActiveTourId = Guid.Empty;
                analyserState.LastTourPosition = 0;
            });
        };
    }

    private void SaveDisposeChannel(RealTimeCameraChannel channel)
    {
        // Events and frames are stopped before Dispose. Any exception from Dispose is logged and
        // swallowed, so removal of the map entry goes on.
        channel.StopEventsProcessing();
        channel.FullStopReceivingFrames();
        try
        {
            channel.Dispose();
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "Exception during disposing channel");
        }
    }

    bool IsReplicationServer
    {
        get
        {
            // Read on each access rather than cached, so every branch uses the current
            // ServerContext answer.
            return ServerContext.IsReplicationServer();
        }
    }
}
