/*
 * Serves one JPEG frame per HTTP request for a camera channel, either live or from the archive.
 * ProcessRequest parses and clamps the query, checks access, and calls Initialize. In live mode,
 * Initialize attaches a fresh per-request queue to a FrameEncoder shared by all requests for the
 * same channel and resolution. In archive mode, it finds or creates an ArchiveSession stored under
 * a session id that the client sends back on later calls. One frame is dequeued and written
 * unchanged, and Release detaches the request. An encoder or session left without users is
 * disposed at once if the process is finished; otherwise a delayed switch-off is scheduled, which
 * a returning request defuses. All shared state lives in static dictionaries guarded by locks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.Queues;
using Gardalor.RealTimeFrameProviding;
using SymeZo.FrameEncoders;
using SymeZo.Helpers;
using BrirarelSDK.CodecManagement;
using DelayedOperation = DelayedAction;

namespace SymeZo.RequestProcessors
{
    /// <summary>
    /// Processes requests for single JPEG frames of a camera channel, taken from real time or from the archive,
    /// resized to the requested parameters
    /// </summary>
    [RawRequestProcessorRegInfo(RequestName = "site", RequestProcessorType = typeof(SiteVideoRequestProcessor), NeedAuth = true)]
    internal class SiteVideoRequestProcessor : CommonVideoChannelRequestProcessor
    {
        private readonly ArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
        private readonly FrameDecodingService _frameDecodingService;
        private readonly GatewayRtChannelProvider _channelProvider;
        private const int WaitAllTimeout = 5000;
        /// <summary>
        /// Used both as the frame wait in ProcessRequest and as the value given to the archive
        /// session switch-off operation.
        /// </summary>
        private const int WaitForFrames = 15000;
        /// <summary>
        /// Per-request queue, created in InitRealtime and attached to the shared encoder. Release
        /// disposes it after FreeRealtimeEncoder has detached it.
        /// </summary>
        private DependentAndSoundFrameQueue _realtimeQueue;
        /// <summary>
        /// Pending delayed disposals of realtime encoders that lost their last subscriber, keyed by
        /// encoder. Every access is made while RealtimeEncoders is locked, not this dictionary.
        /// </summary>
        private static readonly Dictionary<FrameEncoder, DelayedOperation> RtStreamsSwitchOffTimers =
            new Dictionary<FrameEncoder, DelayedOperation>();
        /// <summary>
        /// Maps a channel GUID to a map of resolution key to encoder, so requests for the same
        /// channel and size share one encoder. An entry is removed when its encoder is torn down,
        /// and the inner map is dropped once empty.
        /// </summary>
        private static readonly Dictionary<Guid, Dictionary<int, FrameEncoder>> RealtimeEncoders =
            new Dictionary<Guid, Dictionary<int, FrameEncoder>>();
        /// <summary>
        /// Archive sessions by session id, shared across requests so that one playback can span
        /// many calls. Every access here happens under lock(ArchiveSessions).
        /// </summary>
        public static readonly Dictionary<Guid, ArchiveSession> ArchiveSessions = new Dictionary<Guid, ArchiveSession>();
        /// <summary>
        /// Pending delayed disposals of archive sessions. This map is read and changed only while
        /// ArchiveSessions is locked.
        /// </summary>
        private static readonly Dictionary<ArchiveSession, DelayedOperation> ArchiveSwitchOffTimers =
            new Dictionary<ArchiveSession, DelayedOperation>();
        /// <summary>
        /// Empty means there is no session yet. It is set from the sessionid parameter or by
        /// InitArchive, and cleared when oneframeonly is true.
        /// </summary>
        private Guid _sessionId = Guid.Empty;

        /// <summary>
        /// Creates a new instance of video streaming query processor from absolute channel
        /// </summary>
        /// <param name="requestValidator">Validator request string</param>
        /// <param name="authorizator">Access rights checking</param>
        /// <param name="channelsConfigReader">Channel configurator</param>
        /// <param name="channelProvider">Channel provider</param>
        public SiteVideoRequestProcessor(
            RequestValidator requestValidator,
            IAuthorizator authorizator,
            ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
            FrameDecodingService frameDecodingService,
            IChannelsConfigReader channelsConfigReader,
            GatewayRtChannelProvider channelProvider)
            : base(requestValidator, authorizator, channelsConfigReader)
        {
            _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
            _frameDecodingService = frameDecodingService;
            _channelProvider = channelProvider;
        }

        /// <summary>
        /// Prepares the frame source for the request
        /// </summary>
        protected void Initialize()
        {
            // Filled only when this request revives an encoder or session that had a pending
            // switch-off. That operation was already removed from its dictionary, so running it
            // now makes its guard find no entry and return without disposing anything. It runs
            // after the Init method has released its lock.
            DelayedOperation previousDelayedOperation = null;

            if (!_isArchiveMode)
                InitRealtime(ref previousDelayedOperation);
            else
                InitArchive(ref previousDelayedOperation);

            // если обнаружены предыдущие прицепленные очереди и делегаты по отключению потоков, то запускаем их exec сразу, c очисткой
            if (previousDelayedOperation != null)
                previousDelayedOperation.DelayedExecRightNow();
        }

        private void InitArchive(ref DelayedOperation previousDelayedOperation)
        {
            lock (ArchiveSessions)
            {
                // No session id came with the request, or one-frame mode cleared it. A new session
                // is created under a fresh id, which ProcessRequest then looks up.
                if (_sessionId == Guid.Empty)
                {
                    _sessionId = Guid.NewGuid();
                    ArchiveSessions.Add(_sessionId,
                                        new ArchiveSession(_frameDecodingService, _archiveFramesReceiverFabric,
                                                           ChannelFullGuid, _archiveStartTime, _archiveSpeed, _isForward,
                                                           _oneFrameOnly, CurrentUser, _requestedResolutionX,
                                                           _requestedResolutionY, _fps, _rotationMode)
                                        );
                }
                else
                {
                    ArchiveSession session;
                    // An unknown or already removed session id is replaced by a new session under
                    // a new id. The SessionId response header hands that id back to the client.
                    if (!ArchiveSessions.TryGetValue(_sessionId, out session))
                    {
                        _sessionId = Guid.NewGuid();
                        ArchiveSessions.Add(_sessionId,
                                            new ArchiveSession(_frameDecodingService, _archiveFramesReceiverFabric,
                                                               ChannelFullGuid, _archiveStartTime, _archiveSpeed,
                                                               _isForward, _oneFrameOnly, CurrentUser,
                                                               _requestedResolutionX, _requestedResolutionY, _fps,
                                                               _rotationMode)
                                            );
                        return;
                    }

                    // Reusing a live session: its pending switch-off is taken out of the map so
                    // Initialize can defuse it.
                    if (ArchiveSwitchOffTimers.TryGetValue(session, out previousDelayedOperation))
                        ArchiveSwitchOffTimers.Remove(session);
                }
            }
        }

        private void InitRealtime(ref DelayedOperation previousDelayedOperation)
        {
            // Each request gets its own queue, which is attached to the encoder under this
            // request's FramesQueueId.
            _realtimeQueue = new DependentAndSoundFrameQueue(1, 1) { IsClientServerQueue = true };
            lock (RealtimeEncoders)
            {
                Dictionary<int, FrameEncoder> resolutionToEncoderMap;
                // The first request for a channel creates the inner map; it is removed again when
                // its last encoder goes away.
                if (!RealtimeEncoders.TryGetValue(ChannelFullGuid, out resolutionToEncoderMap))
                {
                    resolutionToEncoderMap = new Dictionary<int, FrameEncoder>();
                    RealtimeEncoders.Add(ChannelFullGuid, resolutionToEncoderMap);
                }

                // Packs the height into the upper 16 bits and the width into the lower 16.
                // Clamping to 64..2048 in ParseInputParameters keeps both below 65536, so keys do
                // not collide. Example: 640x480 gives 480<<16 | 640 = 31457280 + 640 = 31457920.
                int resolutionHash = _requestedResolutionY << 16 | _requestedResolutionX;
                FrameEncoder frameEncoder;
                if (!resolutionToEncoderMap.TryGetValue(resolutionHash, out frameEncoder))
                {
                    GatewayServerBuilder serverBuilder;
                    // The FPS limit and P-frame setting come from the gateway server builder.
                    // Without a builder the request fails with GardalorException, which
                    // ProcessRequest does not catch.
                    if (!GatewayServerBuilder.TryGatewayServerBuilder(out serverBuilder))
                        throw new GardalorException("null reference gateway server builder, init realtime");

                    GatewaySettings settings = serverBuilder.Settings;
                    var realTimeCameraChannel = _channelProvider.FindRealTimeCameraChannelForUser(ChannelFullGuid, CurrentUser);
                    frameEncoder = new RtFrameEncoder(_frameDecodingService, realTimeCameraChannel,
                                                      _requestedResolutionX, _requestedResolutionY,
                                                      settings.FpsLimit.GetValueOrDefault(),
                                                      settings.UsePFrames, false, _rotationMode, false, false);
                    resolutionToEncoderMap.Add(resolutionHash, frameEncoder);
                }
                else
                {
                    // Existing encoder: if it was waiting to be switched off, that operation is
                    // taken so Initialize can defuse it.
                    if (RtStreamsSwitchOffTimers.ContainsKey(frameEncoder))
                    {
                        previousDelayedOperation = RtStreamsSwitchOffTimers[frameEncoder];
                        RtStreamsSwitchOffTimers.Remove(frameEncoder);
                    }
                }

                // Attaching inside the lock ensures a concurrent FreeRealtimeEncoder or switch-off
                // sees the new subscriber when it checks CountSubscribers.
                frameEncoder.AttachFrameQueue(FramesQueueId, _realtimeQueue, 0, false);
            }
        }

        /// <summary>
        /// Free resources
        /// </summary>
        protected void Release()
        {
            // Called from ProcessRequest's finally, so it runs after any exception once the try
            // block is entered. The realtime queue is disposed only after it has been detached
            // from the encoder.
            if (!_isArchiveMode)
            {
                FreeRealtimeEncoder();
                _realtimeQueue.Dispose();
            }
            else
                FreeArchiveSession();
        }

        private void FreeArchiveSession()
        {
            lock (ArchiveSessions)
            {
                ArchiveSession session;
                if (ArchiveSessions.TryGetValue(_sessionId, out session))
                {
                    // A finished process, such as a one-frame request, removes the session and
                    // disposes it immediately.
                    if (IsProcessFinished)
                    {
                        lock (ArchiveSessions)
                        {
                            ArchiveSessions.Remove(_sessionId);
                        }
                        session.Dispose();
                    }
                    else if (ArchiveSwitchOffTimers.ContainsKey(session) == false)
                    {
                        // Otherwise disposal is delayed unless a request reuses the session first.
                        // InitArchive removes the entry, so this guard then returns without
                        // touching the session. The lambda reads _sessionId when it runs.
                        var switchOffDelayedOperation = new DelayedOperation("ArchiveSessionSwitchOff", () =>
                        {
                            try
                            {
                                lock (ArchiveSessions)
                                {
                                    if (ArchiveSwitchOffTimers.ContainsKey(session) == false)
                                        return;
                                        
                                    ArchiveSwitchOffTimers.Remove(session);
                                    ArchiveSessions.Remove(_sessionId);
                                }
                                session.Dispose();
                            }
                            catch (ThreadAbortException)
                            {
                            }
                            catch (Exception ex)
                            {
                                Logging.LogException(ex, string.Empty);
                            }
                        });
                        // The operation is registered under the same lock as the check above, so
                        // one session never gets two pending switch-offs.
                        ArchiveSwitchOffTimers.Add(session, switchOffDelayedOperation);
                        switchOffDelayedOperation.Start(WaitForFrames);
                    }
                }
            }
        }

        private void FreeRealtimeEncoder()
        {
            // Disposal is decided under the lock but carried out after it, so the channel lookup
            // and Dispose do not hold RealtimeEncoders.
            bool needDisposeEncoder = false;
            FrameEncoder frameEncoder = null;
            lock (RealtimeEncoders)
            {
                Dictionary<int, FrameEncoder> resolutionToEncoderMap;
                if (RealtimeEncoders.TryGetValue(ChannelFullGuid, out resolutionToEncoderMap))
                {
                    int resolutionHash = _requestedResolutionY << 16 | _requestedResolutionX;
                    if (resolutionToEncoderMap.TryGetValue(resolutionHash, out frameEncoder))
                    {
                        // Teardown is considered only when this detach takes the subscriber count
                        // from above zero to zero. An encoder that already had no subscribers is
                        // left alone here.
                        bool needDetachChannel = frameEncoder.CountSubscribers > 0;
                        frameEncoder.DetachFrameQueue(FramesQueueId);

                        if (needDetachChannel && frameEncoder.CountSubscribers == 0)
                        {
                            // A finished request removes the map entries now and disposes the
                            // encoder after the lock. Otherwise a switch-off is scheduled with
                            // 30000, unless one is already pending.
                            if (IsProcessFinished)
                            {
                                needDisposeEncoder = true;
                                resolutionToEncoderMap.Remove(resolutionHash);
                                if (resolutionToEncoderMap.Count == 0)
                                    RealtimeEncoders.Remove(ChannelFullGuid);
                            }
                            else
                            {
                                if (!RtStreamsSwitchOffTimers.ContainsKey(frameEncoder))
                                {
                                    var switchOffDelayedOperation = new DelayedOperation("FrameEncoderSwitchOff", () =>
                                        {
                                            try
                                            {
                                                lock (RealtimeEncoders)
                                                {
                                                    // Skipped if InitRealtime reclaimed the encoder,
                                                    // which removes this entry, or if another queue was
                                                    // attached in the meantime.
                                                    if (!RtStreamsSwitchOffTimers.ContainsKey(frameEncoder) || frameEncoder.CountSubscribers > 0)
                                                        return;

                                                    RtStreamsSwitchOffTimers.Remove(frameEncoder);

                                                    resolutionToEncoderMap.Remove(resolutionHash);
                                                    if (resolutionToEncoderMap.Count == 0)
                                                        RealtimeEncoders.Remove(ChannelFullGuid);
                                                }

                                                // The channel detach and Dispose run outside the
                                                // lock, as in the immediate path below.
                                                var realTimeCameraChannel = _channelProvider.FindRealTimeCameraChannelForUser(ChannelFullGuid, CurrentUser);
                                                if (realTimeCameraChannel != null)
                                                    realTimeCameraChannel.FullDetachFrameQueue(frameEncoder.Id);

                                                frameEncoder.Dispose();
                                                frameEncoder = null;
                                            }
                                            catch (ThreadAbortException)
                                            {
                                            }
                                            catch (Exception ex)
                                            {
                                                Logging.LogException(ex, string.Empty);
                                            }
                                        });
                                    RtStreamsSwitchOffTimers.Add(frameEncoder, switchOffDelayedOperation);
                                    switchOffDelayedOperation.Start(30000);
                                }
                            }
                        }
                    }
                }
            }

            // Immediate path: the encoder is already out of the maps, so no other request can
            // attach to it before it is disposed.
            if (needDisposeEncoder)
            {
                var realTimeCameraChannel = _channelProvider.FindRealTimeCameraChannelForUser(ChannelFullGuid, CurrentUser);
                if (realTimeCameraChannel != null)
                    realTimeCameraChannel.FullDetachFrameQueue(frameEncoder.Id);

                frameEncoder.Dispose();
            }
        }

        private bool ParseInputParameters()
        {
            // Order matters. The channel is parsed first, and in archive mode a sessionid
            // parameter replaces parsing of the archive parameters. Explicit resolutionx and
            // resolutiony values then override whatever ParseResolution set.
            if (!ParseChannelGuid())
                return false;
            
            ParseArchiveMode();
            if (_isArchiveMode)
            {
                if (_httpParams.ContainsKey("sessionid"))
                {
                    try
                    {
                        // A malformed value, such as sessionid=abc, lands in the catch and ends
                        // the request with a bad-request response. The fps, resolution and
                        // oneframeonly parsers below behave the same way.
                        _sessionId = Guid.Parse(_httpParams["sessionid"]);
                    }
                    catch
                    {
                        WriteInResponseBadRequest("Parsing \"Sessionid\" parameter is failed");
                        return false;
                    }
                }
                else
                {
                    if (ParseArchiveParams() == false)
                        return false;
                }
            }

            if (_httpParams.ContainsKey("fps"))
            {
                try
                {
                    _fps = Int32.Parse(_httpParams["fps"]);
                }
                catch
                {
                    WriteInResponseBadRequest("Parsing \"fps\" parameter is failed");
                    return false;
                }
            }

            if (!ParseResolution())
                return false;

            if (_httpParams.ContainsKey("resolutionx"))
            {
                try
                {
                    _requestedResolutionX = Int32.Parse(_httpParams["resolutionx"]);
                }
                catch
                {
                    WriteInResponseBadRequest("Parsing \"resolutionX\" parameter is failed");
                    return false;
                }
            }

            if (_httpParams.ContainsKey("resolutiony"))
            {
                try
                {
                    _requestedResolutionY = Int32.Parse(_httpParams["resolutiony"]);
                }
                catch
                {
                    WriteInResponseBadRequest("Parsing \"resolutionY\" parameter is failed");
                    return false;
                }
            }

            if (_httpParams.ContainsKey("oneframeonly"))
            {
                try
                {
                    _oneFrameOnly = Boolean.Parse(_httpParams["oneframeonly"]);
                }
                catch
                {
                    WriteInResponseBadRequest("Parsing \"OneFrameOnly\" parameter is failed");
                    return false;
                }
            }

            // One-frame requests never reuse a session. InitArchive creates a fresh one, and
            // ProcessRequest marks the process finished so Release disposes it right away.
            if (_oneFrameOnly)
                _sessionId = Guid.Empty;

            // Each side is clamped to 64..2048, so resolutionx=20 becomes 64 and 4000 becomes
            // 2048. This also keeps the realtime resolution key unambiguous.
            if (_requestedResolutionX < 64)
                _requestedResolutionX = 64;
            if (_requestedResolutionX > 2048)
                _requestedResolutionX = 2048;
            if (_requestedResolutionY < 64)
                _requestedResolutionY = 64;
            if (_requestedResolutionY > 2048)
                _requestedResolutionY = 2048;

            // Access is checked only after every parameter has parsed, so a malformed request is
            // rejected first.
            if (!CheckAccess())
                return false;

            _rotationMode = SecChannel.MainStreamRotationMode;

            return true;
        }

        /// <summary>
        /// Process server request for this thread
        /// </summary>
        public override void ProcessRequest()
        {
            // The request body is not read, so the input stream is closed first.
            _request.InputStream.Close();

            if (!CheckRam())
                return;

            if (!ParseInputParameters())
                return;

            // An unset group flag counts as allowed because of GetValueOrDefault(true).
            if (!CurrentUser.Group.CanGetTranscodedVideoFromMobileServer.GetValueOrDefault(true))
            {
                WriteInResponseBadRequest("Access to SymeZo denied for this usergroup");
                return;
            }
            
            try
            {
                Initialize();

                FrameRef frameRef;

                if (!_isArchiveMode)
                {
                    // Realtime mode waits WaitForFrames for the next frame on this request's
                    // queue. A null result writes no headers and no body.
                    frameRef = _realtimeQueue.Dequeue(WaitForFrames);
                }
                else
                {
                    ArchiveSession session;
                    lock (ArchiveSessions)
                    {
                        // If the session is gone, the request returns without writing; Release
                        // still runs from finally.
                        if (!ArchiveSessions.TryGetValue(_sessionId, out session))
                            return;
                    }

                    // True only once the end marker has been seen and every already encoded frame
                    // has been taken.
                    if (session.IsEndOfArchive)
                    {
                        WriteInResponseBadRequest("End of archive");
                        return;
                    }

                    frameRef = session.GetNextFrame(WaitForFrames);
                }

                if (frameRef != null)
                {
                    try
                    {
                        _response.ContentType = "image/jpeg";
                        _response.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
                        _response.AddHeader("Pragma", "no-cache");
                        _response.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
                        // The SessionId header lets the client continue this playback by sending
                        // the id back as the sessionid parameter. One-frame sessions are never
                        // continued.
                        if (_isArchiveMode && _oneFrameOnly == false)
                            _response.AddHeader("SessionId", _sessionId.ToString());
                        using (var streamWrapper = new ResponseStreamWriterFactory().CreateWriter(_response.OutputStream, 1, 0))
                        {
                            // The frame's undecoded buffer segment is written unchanged as the
                            // response body.
                            streamWrapper.Write(frameRef.FrameWrapper.UndecodedRefData.Buffer, frameRef.FrameWrapper.UndecodedRefData.Offset, frameRef.FrameWrapper.UndecodedRefData.Length, false);
                        }
                    }
                    finally
                    {
                        // The frame reference is released whether or not writing succeeds.
                        frameRef.Dispose();
                    }
                }
                // Marks the work finished, so Release disposes an encoder or session left without
                // users at once instead of scheduling a switch-off.
                if (_oneFrameOnly)
                    IsProcessFinished = true;
            }
            catch (System.Net.HttpListenerException)
            {
                // Write failures, such as a disconnected client, and null references are logged as
                // info and not rethrown.
                Logging.LogInfo("Write HttpListenerException.");
            }
            catch (NullReferenceException)
            {
                Logging.LogInfo("Write NullReferenceException.");
            }
            finally
            {
                Release();
            }
        }
    }

    /// <summary>
    /// Обертка для архивного видео потока конкретного клиента
    /// </summary>
    public class ArchiveSession : IDisposable
    {
        /// <summary>
        /// Id under which the session's own output queue is attached to its encoder.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();
        private ArchiveFrameEncoder _archiveFrameEncoder;
        private readonly DependentFrameQueue _archiveQueue = new DependentFrameQueue(1, 5000, false);
        private ArchiveFrameSource _archiveProvider;
        /// <summary>
        /// Set by the frame callback when a message with a FrameTime arrives; see IsEndOfArchive.
        /// </summary>
        private bool _endOfArchive;

        /// <summary>
        /// Конструктор сессии архива
        /// </summary>
        /// <param name="frameDecodingService">Service of decoding services to run for Asynchronous frame decryption</param>
        /// <param name="archiveFramesReceiverFabric">Asynchronous receiving and processing frames watch channel</param>
        /// <param name="channelId">To watch the frames</param>
        /// <param name="archiveStartTime">Initial dateTime to query archive</param>
        /// <param name="archiveSpeed">Initial speed to start playback from archive</param>
        /// <param name="isForward">Initial direction of playing in archive</param>
        /// <param name="user">User that was authorised when quering archive</param>
        public ArchiveSession(FrameDecodingService frameDecodingService,
                              ArchiveFramesReceiverFabric archiveFramesReceiverFabric, Guid channelId,
                              DateTime archiveStartTime, double archiveSpeed, bool isForward, bool oneFrameOnly, User user,
                              int resolutionX, int resolutionY, int fps, RotationModes rotationMode)
        {
            // The construction order is: encoder, then frame source with its callback, then
            // playback, then the output queue attached with the requested fps.
            _archiveQueue.IsClientServerQueue = true;

            GatewayServerBuilder serverBuilder;
            if (!GatewayServerBuilder.TryGatewayServerBuilder(out serverBuilder))
                throw new GardalorException("null reference gateway server builder, construct archive session");

            GatewaySettings settings = serverBuilder.Settings;

            _archiveFrameEncoder = new ArchiveFrameEncoder(frameDecodingService, resolutionX,
                                                           resolutionY,
                                                           settings.FpsLimit.GetValueOrDefault(),
                                                           settings.UsePFrames, false, rotationMode, false);
            _archiveProvider = new ArchiveFrameSource(archiveFramesReceiverFabric, channelId, user, null, false);
            // Archive frames flow from the source callback into the encoder's VideoSourceQueue,
            // then from the encoder into _archiveQueue, where GetNextFrame reads them.
            _archiveProvider.SubscribeFramesReceived((srcGuid, frameWithId) => FrameCameFromArchiveFrameChannel(frameWithId));
            _archiveProvider.Play(isForward, archiveSpeed, true, false, FramesDefaults.DefaultFramesCount, archiveStartTime, false, false, false, default(SearchTypes));
            _archiveFrameEncoder.AttachFrameQueue(_id, _archiveQueue, fps, false);
        }

        private void FrameCameFromArchiveFrameChannel(FrameMessage frameWithId)
        {
            try
            {
                // A message carrying a FrameTime is treated as the end-of-archive marker, and its
                // frame, if any, is still queued.
                if (frameWithId.FrameTime != null)
                {
                    _endOfArchive = true;
                    if (frameWithId.frame != null)
                        _archiveFrameEncoder.VideoSourceQueue.Enqueue(frameWithId.frame.GetCopy());
                }
                // Video frames are queued as copies made with GetCopy.
                if ((frameWithId.frame != null) && (frameWithId.frame.FrameWrapper.IsVideoFrame()))
                    _archiveFrameEncoder.VideoSourceQueue.Enqueue(frameWithId.frame.GetCopy());
            }
            catch (Exception ex)
            {
                // Errors are logged here and do not reach the caller of the archive source's
                // callback.
                Logging.LogException(ex, "Error in recieving frames from archive");
            }
        }

        /// <summary>
        /// Whether the end of the archive has been reached and all frames were taken
        /// </summary>
        public bool IsEndOfArchive
        {
            // Example: if the marker has been seen but two frames are still queued, this stays
            // false until both are taken.
            get { return _archiveQueue.Count == 0 && _endOfArchive; }
        }

        /// <summary>
        /// Новый фрейм (Blocking)
        /// </summary>
        /// <param name="maxWaitTimeMs">Max waiting time </param>
        /// <returns>Blocking annotated frame</returns>
        public FrameRef GetNextFrame(int maxWaitTimeMs)
        {
            return _archiveQueue.Dequeue(maxWaitTimeMs);
        }

        /// <summary>
        /// Освободить ресурсы
        /// </summary>
        public void Dispose()
        {
            // The source is stopped and released before the encoder it feeds is disposed. Nulling
            // the fields makes a repeated call skip them.
            if (_archiveProvider != null)
            {
                _archiveProvider.Stop();
                _archiveProvider.Dispose();
                _archiveProvider = null;
            }
            if (_archiveFrameEncoder != null)
            {
                _archiveFrameEncoder.Dispose();
                _archiveFrameEncoder = null;
            }
            _archiveQueue.Dispose();
        }
    }
}
