/*
 * Runs one HLS session. The constructor starts a dedicated thread that creates an HlsWriter. That
 * thread pumps frames into the writer from either a realtime channel queue or the archive until
 * Dispose sets the terminate flag. The writer's events push finished segments into the segment
 * storage and release anyone waiting for the first portion. Client requests for playlists or
 * segments go through GetHlsDataWithLifeTime under one lock. Each request resets an inactivity
 * counter, which the workers cache raises on every timer tick through IsNoActivity.
 */
using System;

using System.Collections.Concurrent;
using System.Threading;
using System.Timers;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.NewArchive;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using SymeZo.Utils;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;


namespace SymeZo.Hls
{
    class HlsWorker : IDisposable 
    {
        internal enum HlsTypes
        {
            PlayList,
            TransportStream
        }

        /// <summary>
        /// Key of this worker in the cache. It also goes into the thread name and the log prefix.
        /// </summary>
        internal readonly Guid HlsSesionId;

        public string Name { get { return _parameters.PlayListName; } }

        /// <summary>
        /// Volatile because Dispose writes it from another thread while the pump loop reads it.
        /// </summary>
        private volatile bool _terminated;

        /// <summary>
        /// Serializes client requests, writer callbacks and inactivity counting.
        /// </summary>
        private readonly object _mediaSegmentsLocker = new object();

        /// <summary>
        /// Number of cache checks since the last successful request.
        /// </summary>
        private int _curNoActivityIterations = 0;
        
        /// <summary>
        /// Identifies this worker's frame queue on the realtime channel so exactly that queue can
        /// be detached.
        /// </summary>
        private readonly Guid _framesQueueId = Guid.NewGuid();
        /// <summary>
        /// Set on the first segment, on end of segments, or on Dispose, so WaitFirstPortion cannot
        /// block past those events.
        /// </summary>
        private readonly ManualResetEvent _firstPortionWaitHandle = new ManualResetEvent(false);

        private readonly HlsLogger _hlsLogger = new HlsLogger();

        private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;

        private readonly GatewayRtChannelProvider _rtChannelProvider;

        private readonly HlsWorkerParameters _parameters;

        private readonly HlsMediaSegmentsStorage _hlsMediaSegmentsStorage;

        public HlsWorker(IArchiveFramesReceiverFabric archiveFramesReceiverFabric, GatewayRtChannelProvider rtChannelProvider, HlsWorkerParameters parameters, Guid hlsSesionId)
        {
            if (archiveFramesReceiverFabric == null)
            {
                throw new ArgumentNullException("archiveFramesReceiverFabric");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
            _rtChannelProvider = rtChannelProvider;
            _parameters = parameters;

            HlsSesionId = hlsSesionId;
            _hlsLogger.LogPrefix = WorkerPrefixStr;

            _hlsMediaSegmentsStorage = new HlsMediaSegmentsStorage(_parameters);

            // The thread starts at once. Every field WorkFunc uses is assigned above this line.
            ThreadUtils.StartThread(WorkFunc, "HlsWorker" + HlsSesionId.ToString("N"));
        }

        /// <summary>
        /// After Dispose, this returns immediately even if no segment exists.
        /// </summary>
        public void WaitFirstPortion(int timeoutMs)
        {
            if (!_firstPortionWaitHandle.WaitOne(timeoutMs))
            {
                throw new TimeoutException("Wait first portion time out");
            }
        }

        /// <summary>
        /// The token is a playlist name for PlayList and a segment name for TransportStream.
        /// </summary>
        public HlsDataWithLifeTime GetHlsDataWithLifeTime(HlsTypes hlsTypes, string hlsDataToken)
        {
            lock (_mediaSegmentsLocker)
            {
                HlsDataWithLifeTime hlsDataWithLifeTime;

                switch (hlsTypes)
                {

                    case HlsTypes.PlayList:
                        hlsDataWithLifeTime = _hlsMediaSegmentsStorage.GetHlsPlayListWithLifeTime(hlsDataToken);
                        break;

                    case HlsTypes.TransportStream:
                        hlsDataWithLifeTime = _hlsMediaSegmentsStorage.GetHlsSegmentWithLifeTimeByName(hlsDataToken);
                        break;

                    default:
                        throw new HlsException("unsupported hls type");
                }

                // Reached only on success. A request that throws leaves the inactivity counter
                // unchanged.
                _curNoActivityIterations = 0;
                return hlsDataWithLifeTime;
            }
        }

        public bool IsNoActivity(int maxNoActivityIterations)
        {
            lock (_mediaSegmentsLocker)
            {
                // Each call counts one iteration. The result turns true once the count exceeds the
                // limit, for example on the 61st call when the limit is 60.
                _curNoActivityIterations++;
                return _curNoActivityIterations > maxNoActivityIterations;
            }
        }

        public void Dispose()
        {
            try
            {
                // Only signals. The pump thread notices the flag on its next loop check, leaves
                // its loop and disposes the writer itself.
                _terminated = true;
                _firstPortionWaitHandle.Set();
                _curNoActivityIterations = 0;
            }
            catch (Exception ex)
            {
                HlsLogger.LogException(ex, "Error in Hls Worker Dispose. HlsSesionId " + HlsSesionId.ToString("N"));
            }
        }

        private void WorkFunc()
        {
            try
            {
                // The average frame interval from the parameters. The writer uses it for
                // timestamps and for the packager's frame-rate denominator.
                var avgFps = FrameIntervalsHelper.GetAvgFrameInterval(_parameters.ToGetFrameIntervalParameters());

                _hlsLogger.DebugLogInfo("avgFps={0}", avgFps.ToString("F"));

                // The using block disposes the writer, and with it the packager, whether
                // processing ends normally or throws.
                using (IHlsWriter hlsWriter = new HlsWriter(_parameters, avgFps))
                {
                    try
                    {
                        hlsWriter.MediaSegmentReady += HlsWriterMediaSegmentReady;
                        hlsWriter.NoMoreMediaSegments += HlsWriterNoMoreMediaSegments;
                         
                        Processing(hlsWriter, _parameters);
                    }
                    finally
                    {
                        hlsWriter.MediaSegmentReady -= HlsWriterMediaSegmentReady;
                        hlsWriter.NoMoreMediaSegments -= HlsWriterNoMoreMediaSegments;
                        
                    }
                }
            }
            catch (Exception ex)
            {
                HlsLogger.LogException(ex, "Exception in HlsWorker WorkFunc HlsSesionId " + HlsSesionId.ToString("N"));
            }
        }

        private string WorkerPrefixStr { get { return "HlsSessionId " + HlsSesionId.ToString("N").ToLowerInvariant(); } }
        
        private void HlsWriterMediaSegmentReady(MpegTranportStreamSegment mpegTranportStreamSegment)
        {
            lock (_mediaSegmentsLocker)
            {
                _hlsMediaSegmentsStorage.AddSegment(mpegTranportStreamSegment);
                _firstPortionWaitHandle.Set();
            }

        }

        private void HlsWriterNoMoreMediaSegments()
        {
            lock (_mediaSegmentsLocker)
            {
                _hlsMediaSegmentsStorage.NoWaitNewSegments();
                _firstPortionWaitHandle.Set();
            }
        }

        private void Processing(IHlsWriter hlsWriter, HlsWorkerParameters parameters)
        {
            if (parameters.IsArchiveMode)
            {
                ProcesingArchive(hlsWriter, parameters);
            }
            else
            {
                ProcessingRealtime(hlsWriter, parameters);
            }
        }

        private void ProcessingRealtime(IHlsWriter hlsWriter, HlsWorkerParameters parameters)
        {
            RealTimeCameraChannel rtChannel = _rtChannelProvider.FindRealTimeCameraChannelForUser(parameters.ChannelId, parameters.User);
            if (rtChannel == null)
            {
                // No channel for this user ends the session's thread through the catch in
                // WorkFunc.
                throw new NullReferenceException("rtChannel");
            }
            var channelStreamTypeVideo = parameters.StreamType.ToChannelStreamTypeVideo();

            try
            {
                var framesQueue = new DependentFrameQueue(40, 5000, false);
                rtChannel.AttachFrameQueue(channelStreamTypeVideo, _framesQueueId, framesQueue);

                while (!_terminated)
                {
                    // Backpressure: while storage holds more than 18 queued segments, wait up to
                    // 500 ms, then loop so termination is re-checked.
                    if (!_hlsMediaSegmentsStorage.WaitIfTooMuchSegments(500))
                    {
                        continue;
                    }

                    // A null dequeue result after the 500 ms wait is skipped. Each frame is
                    // disposed once it has been written.
                    using (var inputFrame = framesQueue.Dequeue(500))
                    {
                        if (inputFrame == null) { continue; }
                        hlsWriter.WriteFrame(inputFrame);
                    }
                }
            }
            finally
            {
                // Detached in finally so the channel stops filling this queue even when writing
                // throws.
                rtChannel.FullDetachFrameQueue(_framesQueueId);
            }


        }

        private void ProcesingArchive(IHlsWriter hlsWriter, HlsWorkerParameters parameters)
        {
            using (var archiveFramesReceiverRightInterface = new ArchiveFramesReceiverRightInterface(_archiveFramesReceiverFabric, parameters.ChannelId, parameters.User))
            {
                while (!_terminated)
                {
                    if (!_hlsMediaSegmentsStorage.WaitIfTooMuchSegments(500))
                    {
                        continue;
                    }

                    // Fetches the next frame in the requested direction and speed. The flag passed
                    // is true when playing backward or at speed 2 or faster.
                    using (var framesCollection =
                        archiveFramesReceiverRightInterface.GetNextFrames(parameters.ArchiveIsForward, parameters.ArchiveSpeed, true, false, StreamTypes.Default,
                            60 * 1000, Guid.Empty, SearchTypes.Video, parameters.ArchiveStartTime, !parameters.ArchiveIsForward || parameters.ArchiveSpeed >= 2.0, false, false))
                    {
                        
                        // At the end of the archive the writer raises NoMoreMediaSegments, so the
                        // playlist gets ENDLIST, and pumping stops.
                        if (framesCollection.UploadingStatus == UploadingStatuses.NoMoreFrames)
                        {
                            hlsWriter.NoMoreFrames();
                            return;
                        }

                        var inputFrame = framesCollection.frame;
                        // A null frame ends processing without signalling the end of segments.
                        if (inputFrame == null)
                        {
                            return;
                        }

                        hlsWriter.WriteFrame(inputFrame);
                    }
                }
            }
        }
    }
}
