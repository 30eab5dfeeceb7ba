/*
 * Pulls frames for one RTSP client from an archive or live provider on a background thread,
 * prepares them, packs them into RTP packets and passes them to the subscribed handlers. Start
 * launches ReceivingFramesFunc, which resolves the channel, builds the provider and the shared
 * ChannelStreamInfo, then runs Loop until Stop, Dispose or cancellation. In Loop, each frame is
 * checked for the no-video timeout, converted by TryConvertFrame, used by FillMediaSourceInfo to
 * rebuild the track list, mapped to an RTP type, packetized and handed to the handlers. _syncRoot
 * guards _mediaSourceInfo, which both the receiving thread and SourceInfo callers use.
 */
using Gardalor.ClientServer.Rtsp.MediaSources;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Gardalor;
using Gardalor.Queues;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.ClientServer.Rtsp;
using Gardalor.ClientServer.Rtsp.Exceptions;
using Gardalor.NewArchive;
using Gardalor.Util;

internal class FramesReceiver : IDisposable, IFrameHeaderParser
{
    private readonly IChannelRepository _serverConfiguration;
    private readonly IBytesMemoryManager _memoryManager;
    private readonly ISessionManager _sessionManager;
    private readonly FrameDecodingService _frameDecodingService;
    /// <summary>
    /// Used twice: as the wait limit for each dequeue and as the longest allowed gap between video
    /// frames while other frames keep arriving.
    /// </summary>
    private readonly int _framesTimeoutMs;
    private readonly RtspRequestParams _clientInfo;
    private readonly RtpPacketizer _splitter;
    /// <summary>
    /// Both flags are read by the receiving thread on every loop pass without taking the lock, so
    /// writes from Stop and Dispose are seen there.
    /// </summary>
    volatile bool _isDisposed;
    volatile bool _isReceiving;
    /// <summary>
    /// Null until the receiving thread first creates it. A later run after Stop and Start keeps it,
    /// and its EndDateTime becomes the archive resume point.
    /// </summary>
    private ChannelStreamInfo _mediaSourceInfo;
    private ThreadWrapper _receivingThread;
    /// <summary>
    /// Never reset, so once a key frame or Dispose has set it, every later wait returns at once.
    /// </summary>
    private readonly ManualResetEvent _mediaSourceInfoReceived = new ManualResetEvent(false);
    private readonly object _syncRoot = new object();
    /// <summary>
    /// Changed only through the compare-and-swap loops below, and read once per frame by the
    /// receiving thread.
    /// </summary>
    private Action<RtpPackedFrame> frameReadyHandler;

    /// <summary>
    /// Per-run state. Loop creates a fresh one each time it starts, so error flags and key-frame
    /// waiting start over after a restart.
    /// </summary>
    private class ReceivingContext
    {
        public readonly SoundTranscoder soundTranscoder;
        public bool huffmanErrorOccurred;
        /// <summary>
        /// Starts at 0, so the first sound error is logged once TickCount is past 10 seconds, or is
        /// negative.
        /// </summary>
        public int lastSoundErrorTick;
        public int mjpegRetryTick;
        /// <summary>
        /// Starts at the time of creation, so the no-video timeout counts from the start of Loop.
        /// </summary>
        public int lastVideoFrameTick = Environment.TickCount;
        /// <summary>
        /// Cleared only by an H.264 or HEVC I-frame, or by an MJPEG frame while MJPEG transcoding
        /// is on. Until then Loop drops every converted frame.
        /// </summary>
        public bool awaitingKeyFrame = true;

        public ReceivingContext(SoundTranscoder soundTranscoder)
        {
            if (soundTranscoder == null) throw new ArgumentNullException("soundTranscoder");
            this.soundTranscoder = soundTranscoder;
        }
    }

    /// <summary>
    /// Only frameDecodingService is null-checked. The other arguments are stored as given, and the
    /// two ports go only to the packetizer.
    /// </summary>
    public FramesReceiver(RtspRequestParams clientInfo, IChannelRepository serverConfiguration, IBytesMemoryManager memoryManager,
        ISessionManager sessionManager, FrameDecodingService frameDecodingService, int framesTimeoutMs, uint? serverPort, ushort? MediaRcvPort)
    {
        if (frameDecodingService == null) throw new ArgumentNullException("frameDecodingService");

        _clientInfo = clientInfo;
        _serverConfiguration = serverConfiguration;
        _memoryManager = memoryManager;
        _sessionManager = sessionManager;
        _frameDecodingService = frameDecodingService;
        _framesTimeoutMs = framesTimeoutMs;
        _splitter = new RtpPacketizer(memoryManager, clientInfo, serverConfiguration, serverPort, MediaRcvPort);
    }

    public event Action Stopped;

    /// <summary>
    /// Lock-free add. It reads the current delegate, builds the combined one and swaps it in only
    /// if the field is unchanged. If another thread changed it in between, it retries with the new
    /// value.
    /// </summary>
    public void AddFrameReadyHandler(Action<RtpPackedFrame> handler)
    {
        while (true)
        {
            var original = frameReadyHandler;
            var combined = (Action<RtpPackedFrame>)Delegate.Combine(original, handler);
            if (ReferenceEquals(Interlocked.CompareExchange(ref frameReadyHandler, combined, original), original)) return;
        }
    }

    /// <summary>
    /// Mirrors AddFrameReadyHandler. Removing the last handler leaves the field null, which the
    /// ?.Invoke in Loop treats as "no subscribers".
    /// </summary>
    public void RemoveFrameReadyHandler(Action<RtpPackedFrame> handler)
    {
        while (true)
        {
            var original = frameReadyHandler;
            var remaining = (Action<RtpPackedFrame>)Delegate.Remove(original, handler);
            if (ReferenceEquals(Interlocked.CompareExchange(ref frameReadyHandler, remaining, original), original)) return;
        }
    }

    /// <summary>
    /// Throws after Dispose. It can return null if the receiving thread has not yet created the
    /// stream info.
    /// </summary>
    public ChannelStreamInfo SourceInfo
    {
        get
        {
            lock (_syncRoot)
            {
                if (_isDisposed) throw new ObjectDisposedException("FramesReceiver.MediaSourceInfo");
                return _mediaSourceInfo;
            }
        }
    }

    /// <summary>
    /// The client parameters are passed to the thread as its argument. The thread name holds the
    /// channel id, the number and the start time in round-trip format, or an empty time when none
    /// is given.
    /// </summary>
    public void Start()
    {
        if (_isReceiving) return;

        var timeStr = _clientInfo.StartTime != null ? _clientInfo.StartTime.Value.ToString("o") : "";
        var threadName =
            $"RtspSource: id={_clientInfo.ChannelId}," +
            $"num={_clientInfo.ChannelNum}," +
            $"time={timeStr}";
        _receivingThread = ThreadWrapper.RunWithParameter(_clientInfo, ReceivingFramesFunc,
            threadName, ThreadPriority.BelowNormal, ThreadUtils.ThreadMaxStackSize);
        _isReceiving = true;
    }

    /// <summary>
    /// Loop checks the flag before each dequeue and again after it returns. The join waits at most
    /// one second, so the thread may still be running when this returns.
    /// </summary>
    public void Stop()
    {
        _isReceiving = false;
        _receivingThread.TryJoin(1000);
    }

    /// <summary>
    /// Does not join the thread. Loop sees _isDisposed and exits on its next check. Setting the
    /// event wakes anyone blocked in WaitForMediaSourceInfoReceived, and the handlers are dropped
    /// so no more frames are delivered.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;

        _mediaSourceInfoReceived.Set();
        Stopped = null;
        frameReadyHandler = null;
    }

    /// <summary>
    /// Passes through to the packetizer's current RTP timestamp for the track.
    /// </summary>
    uint IFrameHeaderParser.ReadFrameFlags(MediaTrack track)
    {
        return _splitter.GetTimestamp(track);
    }

    ushort IFrameHeaderParser.GetSequenceNumber(MediaTrack track)
    {
        return _splitter.GetSequenceNumber(track);
    }

    /// <summary>
    /// Returns true once a key frame has filled the track info, and also after Dispose.
    /// </summary>
    public bool WaitForMediaSourceInfoReceived(int timeOutMs)
    {
        return _mediaSourceInfoReceived.WaitOne(timeOutMs);
    }

    /// <summary>
    /// Only H.264 and HEVC I-frames and MJPEG frames affect the track list. Other frames leave it
    /// as it is. The list is rebuilt only when the codec or the parameter sets change. Exceptions
    /// thrown here are caught by Loop's general handler, and that frame is dropped.
    /// </summary>
    private void FillMediaSourceInfo(FrameRef fr)
    {
        if (fr.FrameWrapper.IsH264() && fr.FrameWrapper.IsIFrame())
        {
            var bytes = fr.FrameWrapper.GetAdditionalData();
            using (var referencedBytes = _memoryManager.CreateReferencedBytesFrom(bytes))
            using (var spsAndPpsList = BytesReferencer.FindParameterSets(referencedBytes, false))
            {
                // The first two parameter sets found in the frame's additional data are taken as
                // SPS and PPS in that order.
                if (spsAndPpsList.Count < 2)
                {
                    throw new RtspException("RtspSource->Not found correct H.264 SPS PPS");
                }

                lock (_syncRoot)
                {
                    var spsBytes = spsAndPpsList[0];
                    var ppsBytes = spsAndPpsList[1];

                    // Set before the comparison, so waiters are released even when the parameter
                    // sets are unchanged.
                    _mediaSourceInfoReceived.Set();

                    var videoTrack = _mediaSourceInfo.TrackList.FirstOrDefault(track => track.SupportsFrameType(RtpFrameTypes.H264I)) as H264VideoTrack;
                    if (videoTrack != null && 
                        RefDataFactory.BytesEquals(videoTrack.SpsBytes, spsBytes) &&
                        RefDataFactory.BytesEquals(videoTrack.PpsBuffer, ppsBytes))
                        return;

                    // Clearing also removes the audio track, which is why it is added again below
                    // when sound is on.
                    _mediaSourceInfo.TrackList.Clear();
                    _mediaSourceInfo.TrackList.Add(new H264VideoTrack("trackID=0", spsBytes, ppsBytes));

                    if (_mediaSourceInfo.IsSoundOn)
                    {
                        _mediaSourceInfo.TrackList.Add(new G711AudioTrack("trackID=1"));
                    }
                }
            }
        }
        else if (fr.FrameWrapper.IsMjpeg())
        {
            lock (_syncRoot)
            {
                _mediaSourceInfoReceived.Set();
                // An existing MJPEG track is kept, so the list is rebuilt only when switching to
                // MJPEG from another codec.
                if (_mediaSourceInfo.TrackList.FirstOrDefault(track => track.SupportsFrameType(RtpFrameTypes.Mjpeg)) != null)
                    return;

                _mediaSourceInfo.TrackList.Clear();
                _mediaSourceInfo.TrackList.Add(new MjpegVideoTrack("trackID=0"));
                if (_mediaSourceInfo.IsSoundOn)
                {
                    _mediaSourceInfo.TrackList.Add(new G711AudioTrack("trackID=1"));
                }
            }
        }
        else if (fr.FrameWrapper.IsHevc() && fr.FrameWrapper.IsIFrame())
        {
            var bytes = fr.FrameWrapper.GetAdditionalData();
            using (var referencedBytes = _memoryManager.CreateReferencedBytesFrom(bytes))
            using (var nalUnits = BytesReferencer.FindParameterSets(referencedBytes, false))
            {
                // HEVC needs three parameter sets, read in order as VPS, SPS and PPS.
                if (nalUnits.Count < 3)
                {
                    throw new RtspException("RtspSource -> Correct H.265 VPS SPS PPS wasn't found");
                }

                lock (_syncRoot)
                {
                    var vpsBytes = nalUnits[0];
                    var spsBytes = nalUnits[1];
                    var ppsBytes = nalUnits[2];
                    
                    _mediaSourceInfoReceived.Set();

                    var videoTrack = _mediaSourceInfo.TrackList.FirstOrDefault(track => track.SupportsFrameType(RtpFrameTypes.H265I)) as H265Track;
                    if (videoTrack != null && 
                        RefDataFactory.BytesEquals(videoTrack.VpsBytes, vpsBytes) &&
                        RefDataFactory.BytesEquals(videoTrack.SpsBytes, spsBytes) &&
                        RefDataFactory.BytesEquals(videoTrack.PpsBytes, ppsBytes))
                        return;

                    _mediaSourceInfo.TrackList.Clear();
                    _mediaSourceInfo.TrackList.Add(new H265Track(vpsBytes, spsBytes, ppsBytes));

                    if (_mediaSourceInfo.IsSoundOn)
                    {
                        _mediaSourceInfo.TrackList.Add(new G711AudioTrack("trackID=1"));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Example: with a 10000 ms timeout and the last video frame at tick 5000, a sound frame at
    /// tick 16000 gives 11000 &gt; 10000 and throws. This exception is raised outside Loop's inner
    /// try, so it ends the receiving thread. If the tick counter has wrapped below the stored
    /// value, the check is skipped and the stored tick is reset.
    /// </summary>
    private void CheckReceivingVideoFramesTimeout(FrameRef fr, ReceivingContext receivingFramesContext)
    {
        var timeTicks = Environment.TickCount;
        if (!fr.FrameWrapper.IsVideoFrame() && receivingFramesContext.lastVideoFrameTick <= timeTicks)
        {
            if (timeTicks - receivingFramesContext.lastVideoFrameTick > _framesTimeoutMs)
            {
                throw new RtspException("RtspSource->No Video frames timeout");
            }

            return;
        }
        receivingFramesContext.lastVideoFrameTick = timeTicks;
    }
    
    /// <summary>
    /// Returns a new FrameRef, which the caller disposes, or null to drop the frame. A null also
    /// leaves awaitingKeyFrame as it was, except for MJPEG with transcoding on, which clears it
    /// first.
    /// </summary>
    private FrameRef TryConvertFrame(FrameRef fr, ReceivingContext receivingFramesContext)
    {
        if (fr.FrameWrapper.IsIFrame())
        {
            if (fr.FrameWrapper.IsH264() || fr.FrameWrapper.IsHevc())
            {
                receivingFramesContext.awaitingKeyFrame = false;
                return fr.GetCopy();
            }
        }

        if (fr.FrameWrapper.IsMjpeg() && _serverConfiguration.IsRtspMjpegTranscodingOn)
        {
            receivingFramesContext.awaitingKeyFrame = false;
            // After a Huffman error, frames are transcoded only when the 450 ms helper check
            // passes. All other frames are dropped.
            if (receivingFramesContext.huffmanErrorOccurred)
            {
                return TimeoutHelper.TimeDiffMilliseconds(ref receivingFramesContext.mjpegRetryTick, 450.0)
                    ? FrameTranscoder.TranscodeMjpeg(fr)
                    : null;
            }
            else
            {
                return fr.GetCopy();
            }
        }

        if (fr.FrameWrapper.IsSoundFrame())
        {
            try { return receivingFramesContext.soundTranscoder.CreateConvertedFrame(fr); }
            catch (Exception ex)
            {
                var curTics = Environment.TickCount;
                // The second test catches a negative difference when TickCount wraps, so logging
                // is not held back for a long time. Errors are logged at most once every 10
                // seconds, and the failing sound frame is always dropped.
                if (curTics - receivingFramesContext.lastSoundErrorTick > 10 * 1000 || curTics - receivingFramesContext.lastSoundErrorTick < 0)
                {
                    receivingFramesContext.lastSoundErrorTick = Environment.TickCount;
                    Logger.Error(ex, "RtspSource->SoundTranscoding");
                }
                return null;
            }
        }

        return fr.GetCopy();
    }

    private static RtpFrameTypes DetermineRtpFrameTypes(FrameRef convertedFrame)
    {
        RtpFrameTypes type = RtpFrameTypes.G711U;

        if (convertedFrame.FrameWrapper.IsH264())
        {
            if (convertedFrame.FrameWrapper.IsIFrame())
                type = RtpFrameTypes.H264I;
            else
            if (convertedFrame.FrameWrapper.IsPFrame())
                type = RtpFrameTypes.H264P;
            else
                type = RtpFrameTypes.H264B;
        }
        if (convertedFrame.FrameWrapper.IsHevc())
        {
            type = convertedFrame.FrameWrapper.IsIFrame() ? RtpFrameTypes.H265I : RtpFrameTypes.H265VID;
        }
        if (convertedFrame.FrameWrapper.IsMjpeg())
        {
            type = RtpFrameTypes.Mjpeg;
        }

        return type;
    }

    /// <summary>
    /// Body of the receiving thread. Setup errors, Loop errors and provider disposal all end here.
    /// Stopped fires first, and the outer catches then log the exception.
    /// </summary>
    private void ReceivingFramesFunc(ThreadArgs threadArgs)
    {
        try
        {
            var clientInfo = (RtspRequestParams)threadArgs.Parameter;

            try
            {
                FrameSourceBase framesProvider;
                // The provider fills this queue and Loop drains it.
                var queue = new DependentAndSoundFrameQueue(150, 30);
                var channelDescr = ChannelResolver.ResolveChannel(clientInfo, _serverConfiguration);
                if (channelDescr == null) throw new RtspException("RtspSource->Not found Channel.");
                Guid channelId = channelDescr.Id;

                // Sound needs both the channel and the client to want it. In archive mode it also
                // needs sound recording to be on for the channel.
                bool isSoundOn = channelDescr.IsSoundOn && clientInfo.IsSoundOn;

                if (clientInfo.IsArchiveMode)
                {
                    if (!channelDescr.ArchiveEnabled) throw new RtspException("RtspSource->Archiving disabled.");
                    isSoundOn = isSoundOn && channelDescr.IsSoundRecOn;

                    var user = _serverConfiguration.TryGetAuthorizedUser(clientInfo.Login, clientInfo.Password);
                    if (user == null) throw new RtspException("RtspSource->Not found user.");
                    DateTime startDateTime;
                    lock (_syncRoot)
                    {
                        // A restarted run resumes from the last delivered frame time. Otherwise it
                        // uses the requested start, or DateTime.MinValue when none was given.
                        startDateTime = _mediaSourceInfo?.EndDateTime ?? clientInfo.StartTime ?? DateTime.MinValue;
                    }

                    var searchParams = new ArchiveFramesProviderParams(channelId, startDateTime, user, clientInfo.Speed, clientInfo.IsForward, isSoundOn, default(SearchTypes));
                    // Speeds above 4.0 are passed to the archive provider as a flag.
                    var speedMoreFourtimes = clientInfo.Speed > 4.0;
                    framesProvider = new ArchiveFramesProvider(_sessionManager, searchParams, queue, speedMoreFourtimes);
                }
                else
                {
                    // Receiving real-time frames
                    var searchParams = new LiveFramesProviderParams(channelId, isSoundOn, clientInfo.StreamType);
                    framesProvider = new LiveFramesProvider(searchParams, queue);
                }

                lock (_syncRoot)
                {
                    // Created only on the first run, so later runs keep the first run's settings
                    // and only update tracks and timestamps.
                    if (_mediaSourceInfo == null)
                    {
                        _mediaSourceInfo = ChannelStreamInfo.Create();
                        _mediaSourceInfo.ChannelId = channelId;
                        _mediaSourceInfo.IsArchiveMode = clientInfo.IsArchiveMode;
                        _mediaSourceInfo.PlaybackSpeed = clientInfo.Speed;
                        _mediaSourceInfo.IsSoundOn = isSoundOn;
                        _mediaSourceInfo.IsSubscribed = clientInfo.IsForward;
                        _mediaSourceInfo.StreamType = clientInfo.StreamType;
                        _mediaSourceInfo.ArchiveEnd = clientInfo.StartTime;
                    }
                }

                try
                {
                    Loop(queue, threadArgs.CancellationToken);
                }
                finally
                {
                    // The provider is disposed even when Loop throws, before Stopped is raised.
                    framesProvider.Dispose();
                }
            }
            finally
            {
                // Raised on every exit after the cast, including failed channel or user lookups.
                // After Dispose it is null and is skipped.
                Stopped?.Invoke();
            }
        }
        catch (TimeoutException e)
        {
            // if no frame arrived in time, receiving connection is broken.
            Logger.Warn(e, "Rtsp->MediaSource");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Rtsp->MediaSource");
        }
    }

    /// <summary>
    /// The sound transcoder and the receiving context live for one call. A null dequeue throws a
    /// TimeoutException, which ends the thread and is logged as a warning.
    /// </summary>
    private void Loop(DependentAndSoundFrameQueue queue, CancellationToken cancellationToken)
    {
        using (var soundTranscoder = new SoundTranscoder((FrameEncodingFormats)10, _frameDecodingService))
        {
            var receivingFramesContext = new ReceivingContext(soundTranscoder);
            while (!cancellationToken.IsCancellationRequested && !_isDisposed && _isReceiving)
            {
                using (FrameRef fr = queue.Dequeue(_framesTimeoutMs))
                {
                    // Checked again because the dequeue can block for up to the timeout, during
                    // which Stop or Dispose may have been called.
                    if (_isDisposed || !_isReceiving) return;
                    if (fr == null) throw new TimeoutException("Couldn't receive frame for allotted time: server configuration was changed or error occurred.");
                    CheckReceivingVideoFramesTimeout(fr, receivingFramesContext);

                    try
                    {
                        using (var convertedFrame = TryConvertFrame(fr, receivingFramesContext))
                        {
                            if (convertedFrame == null) continue;
                            // Frames are converted before the key-frame check so that a key frame
                            // can clear the flag.
                            if (receivingFramesContext.awaitingKeyFrame) continue;
                            FillMediaSourceInfo(convertedFrame);

                            var frameType = DetermineRtpFrameTypes(convertedFrame);

                            lock (_syncRoot)
                            {
                                // A frame with no matching track is dropped, for example a sound
                                // frame typed G711U when sound is off.
                                var track = _mediaSourceInfo.TrackList.FirstOrDefault(c => c.SupportsFrameType(frameType));
                                if (track == null) continue;

                                // This time is the resume point for the next archive run.
                                _mediaSourceInfo.EndDateTime = convertedFrame.FrameWrapper.TimeStamp;
                            }

                            using (var packets = _splitter.TryPacketizeFrame(convertedFrame))
                            {
                                if (packets == null || packets.Count == 0) continue;

                                lock (_syncRoot)
                                {
                                    // The last packet's RTP timestamp and sequence number are
                                    // stored in the shared stream info.
                                    _mediaSourceInfo.Rtp_TimeStamp = packets.Last().Timestamp;
                                    _mediaSourceInfo.Rtp_Seq_NUM = packets.Last().SequenceNumber;
                                }

                                using (var args = new RtpPackedFrame(frameType, packets))
                                {
                                    // Handlers run on the receiving thread and the frame is
                                    // disposed when they return, so they must not use it
                                    // afterwards. An exception from a handler is caught below,
                                    // logged, and the loop moves on to the next frame.
                                    frameReadyHandler?.Invoke(args);
                                }
                            }
                        }
                    }
                    catch (Gardalor.ClientServer.Rtsp.Exceptions.RtspHuffmanCoeffsException)
                    {
                        // huffmanErrorOccurred value is never set false in this thread during lifetime.
                        receivingFramesContext.huffmanErrorOccurred = true;
                    }
                    catch (Exception ex)
                    {
                        // Any other per-frame error, including a missing parameter set, only drops
                        // that frame.
                        Logger.Error(ex, "Rtsp raw frames receiving->TryConvertFrame");
                    }
                }
            }
        }
    }
}
