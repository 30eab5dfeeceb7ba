/*
 * Streams a camera's live or archived video, and optionally its sound, to an HTTP client as
 * chunked, boundary-delimited parts, each holding one JPEG image or one sound fragment.
 * ProcessRequest parses the query, then Initialize builds either a shared real-time encoder or a
 * per-request archive encoder, so parsing must come first. A loop then drains one queue and writes
 * each frame until the client stops, frames stop arriving, a single requested frame is sent or the
 * archive ends. Real-time encoders are shared across requests through static maps keyed by camera
 * and encoder settings, and an idle one is disposed by a delayed timer. Release, run from the
 * finally block, detaches the queues and frees what Initialize created.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Interfaces;
using Gardalor.IpDevices;
using Gardalor.NewArchive;
using Gardalor.Queues;
using Gardalor.RealTimeFrameProviding;
using SymeZo.FrameEncoders;
using IRequestValidator = Gardalor.ClientServer.RequestValidator;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;
using OperationRunner = DelayedAction;

namespace SymeZo.RequestProcessors
{
    using IFrameDecodingService = FrameDecodingService;
    
    /// <summary>
    /// Registers this processor for the "mobile" request name and requires the caller to be
    /// authenticated.
    /// </summary>
    [RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "mobile", RequestProcessorType = typeof(MobileCommonVideoRequestProcessor))]
    internal class MobileCommonVideoRequestProcessor : CommonVideoChannelRequestProcessor
    {
        #region Static fields

        /// <summary>
        /// Shared by all requests: camera id maps to a table from encoder settings to encoder, so
        /// requests for the same camera, resolution type and stream type reuse one encoder. Every
        /// read or write happens inside lock (RealtimeEncoders).
        /// </summary>
        private static readonly Dictionary<Guid, Dictionary<EncoderSettings, FrameEncoder>> RealtimeEncoders =
            new Dictionary<Guid, Dictionary<EncoderSettings, FrameEncoder>>();

        /// <summary>
        /// Last known source size per camera, width then height. ParseInputParameters seeds it with
        /// 240x180, and CheckFrameEncoder overwrites it once an encoder reports the real size.
        /// Guarded by its own lock.
        /// </summary>
        private static readonly Dictionary<Guid, Tuple<int, int>> OriginalResolutions =
            new Dictionary<Guid, Tuple<int, int>>();

        /// <summary>
        /// Pending delayed disposals for encoders whose last subscriber left. An entry is removed
        /// either when a request reuses the encoder or when the timer fires. It is only touched
        /// while RealtimeEncoders is locked.
        /// </summary>
        private static readonly Dictionary<FrameEncoder, OperationRunner> StreamSwitchOffTimers = new Dictionary<FrameEncoder, OperationRunner>();

        #endregion

        private readonly IFrameDecodingService _frameDecodingService;
        private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
        private readonly GatewayRtChannelProvider _channelProvider;
        private GatewayResolution _gatewayResolution;
        private EncoderSettings _gatewayEncoderSettings;
        private const int DefaultResolutionX = 240;
        private const int DefaultResolutionY = 180;
        /// <summary>
        /// Stays true until CheckFrameEncoder succeeds, so the resolution check runs on each
        /// received frame until the source size is known.
        /// </summary>
        private volatile bool _needCheckFrameEncoder = true;

        /// <summary>
        /// With a 1500 ms wait, ten empty waits in a row end the stream after about 15 seconds
        /// without frames.
        /// </summary>
        private const int MaxFrameWaitCount = 10;
        private const int OneFrameWaitTimeout = 1500;

        private ArchiveFrameEncoder _archiveFrameEncoder;
        private ArchiveFrameSource _archiveProvider;
        private VideoStreamFormats _streamFormat;
        private FrameEncodingFormats _soundFormat;
        private bool _fullscreenMode;
        private bool _isForceUseMainStreamType;
        private bool _endOfArchive;
        /// <summary>
        /// The single queue the response loop drains. Encoders attach it to deliver encoded video,
        /// and sound frames are attached or enqueued into it directly.
        /// </summary>
        private DependentAndSoundFrameQueue _queue = new DependentAndSoundFrameQueue(300, 20);
        private readonly ISoundConverter _soundFrameConverter;
        private bool _withContentType;

        public MobileCommonVideoRequestProcessor(IRequestValidator requestValidator, IAuthorizator authorizator,
            IFrameDecodingService frameDecodingService, IArchiveFramesReceiverFabric archiveFramesReceiverFabric,
            IChannelsConfigReader channelsConfigReader, GatewayRtChannelProvider channelProvider)
            : base(requestValidator, authorizator, channelsConfigReader)
        {
            _frameDecodingService = frameDecodingService;
            _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
            _channelProvider = channelProvider;
            // Each request gets its own converter, and Release disposes it if it implements
            // IDisposable.
            _soundFrameConverter = frameDecodingService.CreateSoundConverter();
        }

        protected override void AfterConstruct()
        {
            // Chunked transfer is used because the stream has no length known in advance.
            Response.SendChunked = true;

            if (_queryParams.ContainsKey("withcontenttype"))
            {
                try
                {
                    // A value that fails to parse is only logged, and the flag stays false, so no
                    // content type is set.
                    _withContentType = bool.Parse(_queryParams["withcontenttype"]);
                }
                catch
                {
                    _logFile.AddToLog("Parsing \"withcontenttype\" parameter is failed");
                }
            }

            if (_withContentType)
            {
                Response.ContentType = CommonVideoChannelRequestProcessor.ContentType;
            }

            // These three headers keep clients and proxies from caching the live stream. The
            // Expires value lies in the past, so any stored copy counts as stale.
            Response.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
            Response.AddHeader("Pragma", "no-cache");
            Response.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
        }

        /// <summary>
        /// Reads the mode, resolution and encoder settings that ParseInputParameters sets, so it
        /// must run after a successful parse.
        /// </summary>
        protected void Initialize()
        {
            if (_isArchiveMode)
                InitArchive();
            else InitRealtime();
        }

        private void InitArchive()
        {
            // The archive source is created per request and is never shared, unlike real-time
            // encoders.
            _archiveProvider = new ArchiveFrameSource(_archiveFramesReceiverFabric, GetChannelUid(), CurrentUser, null, false);
            // Every message from the archive, whether video, sound or end marker, is routed to
            // FrameCameFromArchiveFrameChannel.
            _archiveProvider.SubscribeFramesReceived((sId, frameWithId) => FrameCameFromArchiveFrameChannel(frameWithId));
            // The flag computed from direction and speed is true for reverse playback or for speed
            // 2 and above. For example, forward at speed 1 gives false.
            _archiveProvider.Play(_isForward, _archiveSpeed, true, NeedPlaySound,
                CommonVideoChannelRequestProcessor.ArchiveKeyFramesOnly, _archiveStartTime,
                !_isForward || _archiveSpeed >= 2, false, false, default(SearchTypes));
            // Builds the first archive encoder from the gateway resolution computed during parsing
            // and attaches this request's queue to it.
            ChangeArchiveFrameEncoder();
        }

        private void InitRealtime()
        {
            // Limits how much video the queue holds, using the channel's PTZ flag and the
            // requested fps.
            _queue.MaxVideoSize = FrameEncoder.GetCameraQueueMaxSize(SecChannel.IsPTZ, _fps, 1);
            GetRealTimeFrameEncoder();
            // Live sound bypasses the encoder: the camera's main sound stream is attached straight
            // to the output queue. This is skipped when only one frame is wanted.
            if (NeedPlaySound && !_oneFrameOnly)
            {
                _channelProvider.FindRealTimeCameraChannelForUser(GetCamUid(), CurrentUser)
                                .AttachFrameQueue(ChannelStreamTypes.SoundMainStream, FramesQueueId, _queue);
            }
        }

        private void GetRealTimeFrameEncoder()
        {
            // Lookup, creation and insertion happen under one lock, so two requests for the same
            // camera cannot both create an encoder for the same settings.
            lock (RealtimeEncoders)
            {
                Dictionary<EncoderSettings, FrameEncoder> resolutionToEncoderMap;
                if (!RealtimeEncoders.TryGetValue(GetCamUid(), out resolutionToEncoderMap))
                {
                    resolutionToEncoderMap = new Dictionary<EncoderSettings, FrameEncoder>();
                    RealtimeEncoders.Add(GetCamUid(), resolutionToEncoderMap);
                }
                CreateRtFrameEncoder(resolutionToEncoderMap);
            }
        }

        /// <summary>
        /// Returns the encoder already stored under the current settings or creates a new one, and
        /// in both cases attaches this request's queue. Callers hold the RealtimeEncoders lock,
        /// which also guards StreamSwitchOffTimers.
        /// </summary>
        private FrameEncoder CreateRtFrameEncoder(Dictionary<EncoderSettings, FrameEncoder> resolutionToEncoderMap)
        {
            FrameEncoder frameEncoder;
            // A custom resolution type is passed to the encoder as a flag.
            bool isCustomResolution = _gatewayResolution.Type == ResolutionTypes.Custom;

            if (!resolutionToEncoderMap.TryGetValue(_gatewayEncoderSettings, out frameEncoder))
            {
                RealTimeCameraChannel cameraChannel =
                    _channelProvider.FindRealTimeCameraChannelForUser(GetCamUid(), CurrentUser);

                // P-frames are enabled when the chosen gateway resolution allows them or when
                // fullscreen was requested.
                frameEncoder = new RtFrameEncoder(_frameDecodingService, cameraChannel,
                    _gatewayResolution.Width, _gatewayResolution.Height, _gatewayResolution.FpsLimit,
                        _gatewayResolution.UsePFrames || _fullscreenMode, isCustomResolution, _rotationMode,
                            SecChannel.IsPTZ, _isForceUseMainStreamType);

                resolutionToEncoderMap[_gatewayEncoderSettings] = frameEncoder;
            }
            else if (StreamSwitchOffTimers.ContainsKey(frameEncoder))
            {
                // Reusing an encoder that is waiting to be switched off removes its timer entry
                // first. A delayed callback that runs later then finds no entry and returns
                // without disposing the encoder this request now uses.
                OperationRunner streamSwitchOff = StreamSwitchOffTimers[frameEncoder];
                StreamSwitchOffTimers.Remove(frameEncoder);
                if (streamSwitchOff != null)
                {
                    streamSwitchOff.Stop();
                }
            }

            // The attach uses the same FramesQueueId that FreeRealtimeFrameEncoder later detaches.
            frameEncoder.AttachFrameQueue(FramesQueueId, _queue, _fps, _fullscreenMode);

            return frameEncoder;
        }

        /// <summary>
        /// Callback for each archive message. Video goes into the encoder's source queue to be
        /// re-encoded, while sound goes straight into the output queue.
        /// </summary>
        private void FrameCameFromArchiveFrameChannel(FrameMessage frameWithId)
        {
            try
            {
                // A message with a time marks the end of the archive. The loop in ProcessRequest sends the
                // end message once both queues are empty.
                if (frameWithId.FrameTime.HasValue)
                {
                    // Only sets the flag. The loop in ProcessRequest decides when to send the end
                    // message.
                    _endOfArchive = true;
                    if (frameWithId.frame != null)
                    {
                        _archiveFrameEncoder.VideoSourceQueue.Enqueue(frameWithId.frame.GetCopy());
                    }
                }
                if (frameWithId.frame != null)
                {
                    if (frameWithId.frame.FrameWrapper.IsVideoFrame())
                    {
                        // Reads _archiveFrameEncoder at call time, so after
                        // ChangeArchiveFrameEncoder swaps encoders, later video goes to the new
                        // one.
                        _archiveFrameEncoder.VideoSourceQueue.Enqueue(frameWithId.frame.GetCopy());
                    }
                    else if (frameWithId.frame.FrameWrapper.IsSoundFrame)
                    {
                        _queue.Enqueue(frameWithId.frame.GetCopy());
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is caught and logged, so a failing frame does not propagate into
                // the archive source's callback.
                _logFile.AddExceptionToLog(exception, "Error in recieving frames from archive");
            }
        }

        /// <summary>
        /// Returns false while the source size is still unknown, so the loop retries on the next
        /// frame, and returns true once checked. In real-time mode, a size that differs from the
        /// cached one updates the cache and recomputes the gateway resolution. For example, the
        /// default 240x180 against a reported 1920x1080 recomputes the resolution from 1920x1080;
        /// if the resolution type changes, the request moves to a new encoder and the old one is
        /// disposed.
        /// </summary>
        private bool CheckFrameEncoder()
        {
            if (_isArchiveMode)
            {
                // Archive encoders are per request, so they are checked and replaced without
                // touching the shared maps.
                return CheckArchiveFrameEncoder();
            }

            Tuple<int, int> originalResolution;

            lock (OriginalResolutions)
            {
                if (!OriginalResolutions.TryGetValue(GetCamUid(), out originalResolution))
                    return false;
            }

            FrameEncoder initialFrameEncoder = null;
            FrameEncoder newFrameEncoder = null;
            EncoderSettings initialEncoderSettings = null;

            lock (RealtimeEncoders)
            {
                Dictionary<EncoderSettings, FrameEncoder> frameEncoders;

                if (RealtimeEncoders.TryGetValue(GetCamUid(), out frameEncoders))
                {
                    if (!frameEncoders.TryGetValue(_gatewayEncoderSettings, out initialFrameEncoder))
                        return false;

                    // If either reported dimension is zero, the encoder has no source size yet, so
                    // the check is retried on a later frame.
                    if (initialFrameEncoder.OriginalResolutionX * initialFrameEncoder.OriginalResolutionY == 0)
                        return false;

                    // The encoder's size already matches the cached one, so nothing needs to
                    // change.
                    if (initialFrameEncoder.OriginalResolutionX == originalResolution.Item1 &&
                        initialFrameEncoder.OriginalResolutionY == originalResolution.Item2)
                        return true;

                    var newResolution = new Tuple<int, int>(initialFrameEncoder.OriginalResolutionX,
                        initialFrameEncoder.OriginalResolutionY);

                    lock (OriginalResolutions)
                    {
                        OriginalResolutions[GetCamUid()] = newResolution;
                    }

                    // Keeps the old settings so their map entry can be removed after
                    // _gatewayEncoderSettings is replaced below.
                    initialEncoderSettings = new EncoderSettings(_gatewayEncoderSettings.ResolutionType,
                                                                    _gatewayEncoderSettings.StreamType);

                    _gatewayResolution = Common.GetNearestGatewayResolution(_requestedResolutionX,
                        _requestedResolutionY, newResolution.Item1, newResolution.Item2, _fullscreenMode,
                        _streamFormat);

                    StreamTypes streamType = _isForceUseMainStreamType ? StreamTypes.Main : StreamTypes.Alternative;

                    // A new encoder is needed only when the resolution type or stream type
                    // differs. A changed size with the same type keeps the current encoder.
                    if (_gatewayEncoderSettings.ResolutionType != _gatewayResolution.Type ||
                        _gatewayEncoderSettings.StreamType != streamType)
                    {
                        _gatewayEncoderSettings = new EncoderSettings(_gatewayResolution.Type, streamType);
                        // Creates or reuses the encoder for the new settings and attaches this
                        // request's queue to it, under the lock already held.
                        newFrameEncoder = CreateRtFrameEncoder(frameEncoders);
                    }

                    // For a custom resolution, the encoder outputs the source's own size.
                    if (_gatewayResolution.Type == ResolutionTypes.Custom)
                    {
                        initialFrameEncoder.ResolutionX = initialFrameEncoder.OriginalResolutionX;
                        initialFrameEncoder.ResolutionY = initialFrameEncoder.OriginalResolutionY;
                    }
                }

                if (newFrameEncoder != null)
                {
                    // Removes the old settings entry, and the camera's entry once its table is
                    // empty.
                    frameEncoders.Remove(initialEncoderSettings);

                    if (frameEncoders.Count == 0)
                    {
                        RealtimeEncoders.Remove(GetCamUid());
                    }
                }
            }

            // Detaching and disposing run after the lock is released.
            if (newFrameEncoder != null)
            {
                RealTimeCameraChannel cameraChannel =
                    _channelProvider.FindRealTimeCameraChannelForUser(GetChannelUid(), CurrentUser);
                if (cameraChannel != null)
                {
                    cameraChannel.FullDetachFrameQueue(initialFrameEncoder.Id);
                }

                initialFrameEncoder.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Only the resolution type is compared; the stream type is carried over unchanged. It
        /// returns false while either reported dimension is zero.
        /// </summary>
        private bool CheckArchiveFrameEncoder()
        {
            if (_archiveFrameEncoder.OriginalResolutionX * _archiveFrameEncoder.OriginalResolutionY == 0)
                return false;

            var newResolution = new Tuple<int, int>(_archiveFrameEncoder.OriginalResolutionX,
                _archiveFrameEncoder.OriginalResolutionY);

            ResolutionTypes oldResolutionType = _gatewayResolution.Type;

            _gatewayResolution = Common.GetNearestGatewayResolution(_requestedResolutionX,
                _requestedResolutionY, newResolution.Item1, newResolution.Item2, _fullscreenMode,
                _streamFormat);

            _gatewayEncoderSettings = new EncoderSettings(_gatewayResolution.Type, _gatewayEncoderSettings.StreamType);

            // A new archive encoder is built only when the resolution type changes.
            if (_gatewayResolution.Type != oldResolutionType)
            {
                ChangeArchiveFrameEncoder();
            }

            if (_gatewayResolution.Type == ResolutionTypes.Custom)
            {
                _archiveFrameEncoder.ResolutionX = _archiveFrameEncoder.OriginalResolutionX;
                _archiveFrameEncoder.ResolutionY = _archiveFrameEncoder.OriginalResolutionY;
            }
            return true;
        }

        /// <summary>
        /// The new encoder is attached to the queue before the old one is detached and disposed.
        /// Both use the same FramesQueueId.
        /// </summary>
        private void ChangeArchiveFrameEncoder()
        {
            ArchiveFrameEncoder newArchiveFrameEncoder = new ArchiveFrameEncoder(
                _frameDecodingService,
                _gatewayResolution.Width,
                _gatewayResolution.Height,
                _gatewayResolution.FpsLimit,
                _gatewayResolution.UsePFrames,
                true,//для архива всегда используем кастомные разрешения
                _rotationMode,
                false);

            newArchiveFrameEncoder.AttachFrameQueue(FramesQueueId, _queue, _fps, _fullscreenMode);

            if (_archiveFrameEncoder != null)
            {
                _archiveFrameEncoder.DetachFrameQueue(FramesQueueId);
                _archiveFrameEncoder.Dispose();
            }

            _archiveFrameEncoder = newArchiveFrameEncoder;
        }

        /// <summary>
        /// Отцепляем очереди, освобождаем ресурсы
        /// </summary>
        protected void Release()
        {
            // Runs from ProcessRequest's finally block, including after a failed parse or a
            // low-RAM exit, so every step is guarded against objects that were never created.
            if (_isArchiveMode)
            {
                if (_archiveProvider != null)
                {
                    // The archive source is stopped and disposed before the archive encoder it
                    // feeds.
                    _archiveProvider.Stop();
                    _archiveProvider.Dispose();
                    _archiveProvider = null;
                }

                if (_archiveFrameEncoder != null)
                {
                    _archiveFrameEncoder.Dispose();
                    _archiveFrameEncoder = null;
                }
            }
            else
            {
                // Null when parsing ended before the settings were computed. A shared encoder is
                // never disposed here directly; FreeRealtimeFrameEncoder decides its fate.
                if (_gatewayEncoderSettings != null)
                {
                    FreeRealtimeFrameEncoder(_gatewayEncoderSettings);
                }
                if (NeedPlaySound)
                {
                    _channelProvider.FindRealTimeCameraChannelForUser(GetChannelUid(), CurrentUser)
                                    .DetachFrameQueue(ChannelStreamTypes.SoundMainStream, FramesQueueId);
                }
            }

            // Nulls the queue after disposing it.
            _queue.Dispose();
            _queue = null;

            (_soundFrameConverter as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Detaches this request from the shared encoder for the given settings. If this request
        /// was the last subscriber, the encoder is disposed at once when the request is stopped;
        /// otherwise a 30-second timer is scheduled, and a request that reuses the encoder within
        /// that time cancels the timer in CreateRtFrameEncoder.
        /// </summary>
        private void FreeRealtimeFrameEncoder(EncoderSettings gatewayResolutionType)
        {
            FrameEncoder frameEncoderToDispose = null;

            lock (RealtimeEncoders)
            {
                Dictionary<EncoderSettings, FrameEncoder> resolutionToEncoderMap;

                if (!RealtimeEncoders.TryGetValue(GetCamUid(), out resolutionToEncoderMap))
                    return;

                FrameEncoder frameEncoder;

                if (!resolutionToEncoderMap.TryGetValue(gatewayResolutionType, out frameEncoder))
                {
                    Console.WriteLine(DateTime.Now.ToLongTimeString() + "Не нашли енкодер!!!");
                    _logFile.AddToLog("Не нашли енкодер!!!");
                    return;
                }

                // The subscriber count is read before detaching. With 1 before and 0 after, the
                // method goes on. With 2 before, 1 remains, so it returns. With 0 before, this
                // request was not counted, so it also returns.
                bool hasSubscribers = frameEncoder.CountSubscribers != 0;
                frameEncoder.DetachFrameQueue(FramesQueueId);

                if (!hasSubscribers || frameEncoder.CountSubscribers != 0)
                {
                    return;
                }

                // Set after a one-frame response or when the request has stopped. In that case
                // there is no delay, and the encoder is removed and disposed below.
                if (_stoppped)
                {
                    resolutionToEncoderMap.Remove(gatewayResolutionType);

                    if (resolutionToEncoderMap.Count == 0)
                    {
                        RealtimeEncoders.Remove(GetCamUid());
                    }

                    frameEncoderToDispose = frameEncoder;
                }
                else if (!StreamSwitchOffTimers.ContainsKey(frameEncoder))
                {
                    // The callback captures the settings, the encoder variable and the camera's
                    // table, so it can remove exactly this entry later.
                    OperationRunner streamSwitchOff = new OperationRunner("FrameEncoderSwitchOff",
                        () => DeleteFrameEncoderDelayedOperation(gatewayResolutionType, ref frameEncoder, resolutionToEncoderMap));

                    StreamSwitchOffTimers.Add(frameEncoder, streamSwitchOff);

                    streamSwitchOff.Start(30000);
                }
            }

            // The channel detach and dispose run after the RealtimeEncoders lock is released.
            if (frameEncoderToDispose != null)
            {
                RealTimeCameraChannel cameraChannel = _channelProvider.FindRealTimeCameraChannelForUser(GetChannelUid(), CurrentUser);
                if (cameraChannel != null)
                {
                    cameraChannel.FullDetachFrameQueue(frameEncoderToDispose.Id);
                }

                frameEncoderToDispose.Dispose();
            }
        }

        /// <summary>
        /// Timer callback. Under the lock, it returns if the timer entry is gone (the encoder was
        /// reused) or if a subscriber has attached since. Otherwise it drops the timer entry and
        /// the map entries, then detaches and disposes the encoder outside the lock.
        /// </summary>
        private void DeleteFrameEncoderDelayedOperation(EncoderSettings gatewayResolutionType,
            ref FrameEncoder frameEncoder, Dictionary<EncoderSettings, FrameEncoder> resolutionToEncoderMap)
        {
            try
            {
                lock (RealtimeEncoders)
                {
                    if (!StreamSwitchOffTimers.ContainsKey(frameEncoder) || frameEncoder.CountSubscribers != 0)
                    {
                        return;
                    }

                    StreamSwitchOffTimers.Remove(frameEncoder);

                    resolutionToEncoderMap.Remove(gatewayResolutionType);

                    if (resolutionToEncoderMap.Count == 0)
                    {
                        RealtimeEncoders.Remove(GetCamUid());
                    }
                }

                var cameraChannel = _channelProvider.FindRealTimeCameraChannelForUser(GetChannelUid(), CurrentUser);
                if (cameraChannel != null)
                {
                    cameraChannel.FullDetachFrameQueue(frameEncoder.Id);
                }

                frameEncoder.Dispose();
                // Clears the variable passed by reference after the encoder is disposed.
                frameEncoder = null;
            }
            catch (Exception ex)
            {
                // Exceptions are logged, so a failure does not propagate out of the timer
                // callback.
                _logFile.AddExceptionToLog(ex, String.Empty);
            }
        }

        /// <summary>
        /// Parse params
        /// </summary>
        /// <returns>Check parsing is success</returns>
        private bool ParseInputParameters()
        {
            // Steps run in order, and any false return ends the request without sending any
            // frames. Channel and base parameters come first; archive parameters are parsed only
            // in archive mode.
            if (!ParseMandatoryChannel())
                return false;

            if (!ParseBaseParams())
                return false;

            ParseArchiveMode();

            if (_isArchiveMode && !ParseArchiveParams())
                return false;

            if (_queryParams.ContainsKey("sound"))
            {
                // The presence of "sound" selects G711U. An unrecognised "soundformat" value,
                // matched case-insensitively, leaves G711U in place.
                _soundFormat = FrameEncodingFormats.G711U;
                if (_queryParams.ContainsKey("soundformat"))
                {
                    string soundFormat = _queryParams["soundformat"];
                    if (soundFormat.ToLowerInvariant() == "pcm")
                        _soundFormat = FrameEncodingFormats.Pcm;
                    else if (soundFormat.ToLowerInvariant() == "g711u")
                        _soundFormat = FrameEncodingFormats.G711U;
                    else if (soundFormat.ToLowerInvariant() == "g711a")
                        _soundFormat = FrameEncodingFormats.G711A;
                    else if (soundFormat.ToLowerInvariant() == "aac")
                        _soundFormat = FrameEncodingFormats.Aac;
                }
            }

            // A malformed number in fps, resolutionx, resolutiony or oneframeonly ends the
            // request, unlike withcontenttype, which is only logged.
            if (_queryParams.ContainsKey("fps"))
            {
                try
                {
                    _fps = Int32.Parse(_queryParams["fps"]);
                }
                catch
                {
                    WriteToLog("Parsing \"fps\" parameter is failed");
                    return false;
                }
            }

            if (_queryParams.ContainsKey("resolutionx"))
            {
                try
                {
                    _requestedResolutionX = Int32.Parse(_queryParams["resolutionx"]);
                }
                catch
                {
                    WriteToLog("Parsing \"resolutionX\" parameter is failed");
                    return false;
                }
            }

            if (_queryParams.ContainsKey("resolutiony"))
            {
                try
                {
                    _requestedResolutionY = Int32.Parse(_queryParams["resolutiony"]);
                }
                catch
                {
                    WriteToLog("Parsing \"resolutionY\" parameter is failed");
                    return false;
                }
            }

            if (_queryParams.ContainsKey("fullscreen"))
            {
                // Fullscreen is on only for the exact, case-sensitive value "on". For example,
                // "ON" leaves it off.
                _fullscreenMode = string.Compare(_queryParams["fullscreen"], "on", StringComparison.InvariantCulture) == 0;
            }

            if (_queryParams.ContainsKey("streamtype"))
            {
                // The value is lowercased first, so "MainVideo" also forces the main stream.
                _isForceUseMainStreamType = string.Compare(_queryParams["streamtype"].ToLowerInvariant(),
                                         "mainvideo", StringComparison.InvariantCulture) == 0;
            }

            if (_queryParams.ContainsKey("oneframeonly"))
            {
                try
                {
                    _oneFrameOnly = bool.Parse(_queryParams["oneframeonly"]);
                }
                catch
                {
                    WriteToLog("Parsing \"OneFrameOnly\" parameter is failed");
                    return false;
                }
            }

            // Access is checked after the query is parsed but before SecChannel stream settings
            // are read.
            if (!CheckAccess())
                return false;

            ParseSound();

            // The alternative stream is used only for live video when the channel has one enabled
            // and the main stream is not forced. Archive playback always uses the main stream's
            // rotation and format.
            if (!_isArchiveMode && SecChannel.UseAlternativeStream && !_isForceUseMainStreamType)
            {
                _rotationMode = SecChannel.AltStreamRotationMode;
                _streamFormat = SecChannel.AlternativeStreamSettings.StreamFormat;
            }
            else
            {
                _rotationMode = SecChannel.MainStreamRotationMode;
                _streamFormat = SecChannel.MainStreamSettings.StreamFormat;
            }

            Tuple<int, int> originalResolution;

            // The first request for a camera seeds the 240x180 default so a gateway resolution can
            // be chosen now. CheckFrameEncoder corrects the resolution after frames arrive.
            lock (OriginalResolutions)
            {
                if (!OriginalResolutions.TryGetValue(GetCamUid(), out originalResolution))
                {
                    originalResolution = new Tuple<int, int>(DefaultResolutionX, DefaultResolutionY);
                    OriginalResolutions[GetCamUid()] = originalResolution;
                }
            }

            _gatewayResolution = Common.GetNearestGatewayResolution(_requestedResolutionX, _requestedResolutionY,
                originalResolution.Item1, originalResolution.Item2, _fullscreenMode, _streamFormat);

            StreamTypes streamType = _isForceUseMainStreamType ? StreamTypes.Main : StreamTypes.Alternative;

            // These settings are the key into the camera's shared encoder table.
            _gatewayEncoderSettings = new EncoderSettings(_gatewayResolution.Type, streamType);

            ParseIsLocalRequest();

            return true;
        }

        /// <summary>
        /// Обработка запроса на передачу кадров mobile видео
        /// </summary>
        public override void ProcessRequest()
        {
            try
            {
                // Nothing reads the request body, so it is closed at once.
                Request.InputStream.Close();

                if (!CheckRam())
                {
                    return;
                }

                if (!ParseInputParameters())
                    return;

                Initialize();

                using (var streamWriter = new ResponseStreamWriterFactory()
                    .CreateWriter(Response.OutputStream, IsLocalRequest ? 1 : 3, 0))
                {
                    // The handle is signalled when frames are added to the queue.
                    WaitHandle frameAddedHandler = _queue.GetWaitHandle();

                    int tryCount = 0;

                    while (!_stoppped)
                    {
                        // A timeout still falls through to Dequeue, which may return null. The
                        // counter is reset only when a frame is written.
                        if (!frameAddedHandler.WaitOne(OneFrameWaitTimeout))
                        {
                            if (++tryCount >= MaxFrameWaitCount)
                            {
                                break;
                            }
                        }
                        using (var frame = _queue.Dequeue())
                        {
                            // The check needs a real frame to have passed through the encoder, so
                            // it is attempted only when one was dequeued.
                            if (_needCheckFrameEncoder && frame != null && CheckFrameEncoder())
                            {
                                _needCheckFrameEncoder = false;
                            }

                            if (frame != null)
                            {
                                tryCount = 0;

                                using (var frameData = GetFrameBytes(frame))
                                {
                                    if (_oneFrameOnly)
                                    {
                                        // Setting _stoppped makes Release dispose an unshared live
                                        // encoder immediately instead of through the 30-second
                                        // timer.
                                        _stoppped = true;
                                        streamWriter.Write(frameData.Buffer, frameData.Offset, frameData.Length, false);
                                        break;
                                    }
                                    else if (!streamWriter.Write(frameData.Buffer, frameData.Offset, frameData.Length, false))
                                    {
                                        break;
                                    }
                                }
                                continue;
                            }

                            // In live mode _endOfArchive stays false, so the archive encoder is
                            // never touched here. In archive mode, the end message is sent only
                            // after the encoder's input and the output queue are both empty.
                            if (_endOfArchive && !_archiveFrameEncoder.VideoSourceQueue.HasData && !_queue.HasData)
                            {
                                var bytes = GetMJpegContentOfText("End of archive");
                                streamWriter.Write(bytes, 0, bytes.Length, false);
                                break;
                            }
                        }
                    }
                }
            }
            catch (HttpListenerException)
            {
                _logFile.AddWarningToLog("BeginWrite HttpListenerException.");
            }
            catch (NullReferenceException)
            {
                _logFile.AddWarningToLog("BeginWrite NullReferenceException.");
            }
            catch (Exception exception)
            {
                _logFile.AddErrorToLog(exception.ToString());
            }
            finally
            {
                Release();
            }
        }

        /// <summary>
        /// Builds one response part in a new array: the boundary header from _mJpeg, followed by
        /// the payload. For example, a 60-byte header and a 5000-byte payload give a 5060-byte
        /// array.
        /// </summary>
        private IReferencedBytes GetFrameBytes(FrameRef frame)
        {
            IReferencedBytes frameData = frame.FrameWrapper.UndecodedRefData;
            byte[] boundaryBuffer;

            if (frame.FrameWrapper.IsSoundFrame)
            {
                // Sound is converted to the requested format. The label uses that format, or the
                // frame's own encoding when the requested one is Unknown. For example, PCM gives
                // "audio, PCM".
                frameData = _soundFrameConverter.ConvertSoundFragment(frame, _soundFormat);

                string soundFormat = _soundFormat == FrameEncodingFormats.Unknown
                    ? frame.FrameWrapper.EncodingFormat.ToString().ToUpper()
                    : _soundFormat.ToString().ToUpper();

                boundaryBuffer = _mJpeg.GetBoundaryBuffer("audio, " + soundFormat, frameData.Length, frame.FrameWrapper.TimeStamp);
            }
            else
            {
                // Video payload is the frame's undecoded data, sent as is and labelled as JPEG.
                boundaryBuffer = _mJpeg.GetBoundaryBuffer("image/jpeg", frameData.Length, frame.FrameWrapper.TimeStamp);
            }

            var destBuffer = new byte[boundaryBuffer.Length + frameData.Length];

            Buffer.BlockCopy(boundaryBuffer, 0, destBuffer, 0, boundaryBuffer.Length);
            Buffer.BlockCopy(frameData.Buffer, frameData.Offset, destBuffer, boundaryBuffer.Length, frameData.Length);

            return new ByteArrayReference(destBuffer);
        }
    }
}
