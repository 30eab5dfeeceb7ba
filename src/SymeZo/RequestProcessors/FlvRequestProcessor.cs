/*
 * Streams one channel's H.264 video, with optional sound, to the client as FLV, either live or
 * from the archive. ProcessRequest parses and checks the request, then Initialize makes the single
 * _queue the frame source. In live mode the queue is attached to the real-time channel's video
 * stream and, with sound, to the matching sound stream; in archive mode an ArchiveFramesProvider
 * fills it. After the FLV header and metadata, the loop dequeues frames and holds everything back
 * until the first H.264 I-frame supplies the decoder configuration, then writes sound tags, split
 * when long, and timestamp plus video tags. Release in finally detaches the queue and disposes the
 * archive provider.
 */
using System;
using System.Text;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.Archiving.GFramesStorage;
using Gardalor.IpDevices;
using Gardalor.NewArchive;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.Misc;
using Gardalor.Queues;
using Gardalor.RealTimeFrameProviding;
using SymeZo.Flv;
using SymeZo.Utils;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;
using PrioritizedWindowedNetworkStreamWriter = ResponseStreamWriter;
using ISoundFrameConvertor = ISoundConverter;
using ArchiveFramesProviderParameters = ArchiveFramesParams;

namespace SymeZo.RequestProcessors
{
    using IFrameDecodingService = FrameDecodingService;

    [RawRequestProcessorRegInfo(RequestName = "flv", NeedAuth = true,
                                       RequestProcessorType = typeof(FlvRequestProcessor))]
    internal class FlvRequestProcessor : CommonVideoChannelRequestProcessor
    {
        private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
        private readonly GatewayRtChannelProvider _gatewayRtChannelProvider;
        /// <summary>
        /// Used both as the wait for each dequeue and as the span over which the slices of one long
        /// sound fragment get their timestamps spread.
        /// </summary>
        private const int WaitAllTimeout = 1000;

        /// <summary>
        /// Stays false until the first H.264 I-frame is seen; frames before it are dropped because
        /// no decoder configuration has been written yet.
        /// </summary>
        private bool _gotDecoderInfo;
        /// <summary>
        /// Receives video and sound frames alike, so the loop handles them interleaved in the order
        /// the queue yields them.
        /// </summary>
        private readonly DependentAndSoundFrameQueue _queue = new DependentAndSoundFrameQueue(300, 20);

        /// <summary>
        /// MinValue means no frame has been dequeued yet; at end of archive this selects the
        /// no-frames tag instead of the end-of-archive tag.
        /// </summary>
        private DateTime _lastFrameTimestamp = DateTime.MinValue;
        /// <summary>
        /// Sound fragments longer than this are split into slices of at most this length.
        /// </summary>
        private const int MaxSoundFragmentLenght = 200;
        private readonly ISoundFrameConvertor _soundFrameConverter;
        private ArchiveFramesProvider _archiveFramesProvider;
        /// <summary>
        /// Assigned only in live mode; in archive mode it keeps its default value when passed to
        /// the FLV writer.
        /// </summary>
        private ChannelStreamTypes _streamType;

        /// <summary>
        /// Null unless the streamtype query value named a known stream; GetPreferedStreamType
        /// treats null as SubStreamA.
        /// </summary>
        public ChannelStreamTypes? ChannelStreamType;

        public FlvRequestProcessor(RequestValidator requestValidator, IAuthorizator authorizator, IFrameDecodingService frameDecodingService, IArchiveFramesReceiverFabric archiveFramesReceiverFabric,
            IChannelsConfigReader channelsConfigReader, GatewayRtChannelProvider gatewayRtChannelProvider) :
                base(requestValidator, authorizator, channelsConfigReader)
        {
            _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
            _gatewayRtChannelProvider = gatewayRtChannelProvider;
            _soundFrameConverter = frameDecodingService.CreateSoundConverter();
        }

        protected override void AfterConstruct()
        {
            CurrentResponse.ContentType = "video/x-flv";
            CurrentResponse.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
            CurrentResponse.AddHeader("Pragma", "no-cache");
            CurrentResponse.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
        }

        /// <summary>
        /// Archive parameters are parsed only when ParseArchiveMode has set archive mode, and the
        /// access check runs after all parsing.
        /// </summary>
        private bool ParseInputParameters()
        {
            if (!LoadChannelFromCommandOrSendError())
            {
                return false;
            }

            ParseArchiveMode();
            ParseSound();
            ParseChannelStreamType();
            if (_isArchiveMode && !ParseArchiveParams())
            {
                return false;
            }

            if (!CheckAccess())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matching ignores case: MainVideo selects SubStreamA, AlternativeVideo selects
        /// SubStreamB, and any other value leaves ChannelStreamType unchanged.
        /// </summary>
        protected void ParseChannelStreamType()
        {
            string streamTypeString;
            if (!ParsedQueryParams.ContainsKey("streamtype") ||
                !ParsedQueryParams.TryGetValue("streamtype", out streamTypeString))
            {
                return;
            }

            var streamType = streamTypeString.ToLowerInvariant();
            if (streamType == "mainvideo")
            {
                ChannelStreamType = ChannelStreamTypes.SubStreamA;
            }
            else if (streamType == "alternativevideo")
            {
                ChannelStreamType = ChannelStreamTypes.SubStreamB;
            }
        }

        /// <summary>
        /// Resets _lastFrameTimestamp so end-of-archive handling starts from the state where no
        /// frame has been sent.
        /// </summary>
        protected void Initialize()
        {
            _lastFrameTimestamp = DateTime.MinValue;

            if (!_isArchiveMode)
            {
                var realTimeChannel = _gatewayRtChannelProvider.FindRealTimeCameraChannelForUser(GetRequestedChannelId(), CurrentUser);
                _streamType = GetPreferedStreamType(realTimeChannel);
                realTimeChannel.AttachFrameQueue(_streamType, FramesQueueId, _queue);

                if (NeedPlaySound)
                {
                    // The sound stream follows the chosen video stream: SubStreamA takes the main
                    // sound stream and any other choice the alternative one, and both attach to
                    // the same queue under the same FramesQueueId.
                    var streamTypeForSound = _streamType == ChannelStreamTypes.SubStreamA ? ChannelStreamTypes.SoundMainStream : ChannelStreamTypes.SoundAltStream;
                    realTimeChannel.AttachFrameQueue(streamTypeForSound, FramesQueueId, _queue);
                }
            }
            else
            {
                // The provider is given _queue, so archive frames arrive through the same Dequeue
                // loop as live ones.
                var archiveFramesProviderParams = new ArchiveFramesProviderParameters(GetRequestedChannelId(), _archiveStartTime, CurrentUser, _archiveSpeed, _isForward, NeedPlaySound, SearchTypes.OneShot);
                _archiveFramesProvider = new ArchiveFramesProvider(_archiveFramesReceiverFabric, archiveFramesProviderParams, _queue);
            }
        }

        /// <summary>
        /// Rejects the channel when no usable H.264 stream is configured, writing a message to the
        /// browser and throwing, which ProcessRequest's catch logs. Otherwise it starts from the
        /// requested type, defaulting to SubStreamA. It falls back to SubStreamA when no
        /// alternative stream is used, and switches to SubStreamB when the main stream is not
        /// H.264. For example, a non-H.264 main stream with an H.264 alternative stream returns
        /// SubStreamB even when mainvideo was requested.
        /// </summary>
        private ChannelStreamTypes GetPreferedStreamType(RealTimeCameraChannel rtChannel)
        {
            var channelSettings = rtChannel.ChDef;
            var mainStreamIsNotH264 = channelSettings.MainStreamSettings.StreamFormat != VideoStreamFormats.H264 && !channelSettings.UseAlternativeStream;
            var alternativeStreamIsNotH264 = channelSettings.MainStreamSettings.StreamFormat != VideoStreamFormats.H264 && channelSettings.UseAlternativeStream && channelSettings.AlternativeStreamSettings.StreamFormat != VideoStreamFormats.H264;
            if (mainStreamIsNotH264 || alternativeStreamIsNotH264)
            {
                WriteTextToBrowser("Only h264 streams supported. No H264 video on this channel.");
                throw new GardalorException(string.Format("Requested H264 FLV for channel with no H264 stream, channelId={0}", rtChannel.ChannelId));
            }

            var streamType = ChannelStreamType ?? ChannelStreamTypes.SubStreamA;
            if (!channelSettings.UseAlternativeStream && streamType == ChannelStreamTypes.SubStreamB)
            {
                return ChannelStreamTypes.SubStreamA;
            }

            if (channelSettings.MainStreamSettings.StreamFormat != VideoStreamFormats.H264)
            {
                return ChannelStreamTypes.SubStreamB;
            }

            return streamType;
        }

        public override void ProcessRequest()
        {
            if (!ParseInputParameters())
            {
                return;
            }

            CurrentRequest.InputStream.Close();
            // Counts consecutive empty dequeues; every frame resets it, and ten in a row end the
            // stream.
            var noTimeoutsRowCnt = 0;

            CurrentResponse.ContentEncoding = Encoding.UTF8;
            using (var preparedOutputStream = new ResponseStreamWriterFactory().CreateWriter(
                CurrentResponse.OutputStream, 3, 0))
            {
                try
                {
                    Initialize();

                    var flvWriter = FlvWriterFactory.CreateMcFlvWriter(new GetFrameIntervalParameters
                    {
                        ArchiveIsForward = _isForward,
                        ArchiveSpeed = _archiveSpeed,
                        ChannelId = GetChannelId(),
                        IsArchiveMode = _isArchiveMode,
                        StreamType = _streamType,
                        User = CurrentUser
                    });

                    // The FLV header and metadata go out before any frame.
                    var flvHeaderBytes = McFlvWriter.GetFlvHeaderBytes();
                    preparedOutputStream.Write(flvHeaderBytes, 0, flvHeaderBytes.Length, false);

                    var metaBytes = McFlvWriter.GetMetaBytes();
                    preparedOutputStream.Write(metaBytes, 0, metaBytes.Length, false);

                    while (!RequestIsAborted)
                    {
                        if (noTimeoutsRowCnt >= 10)
                        {
                            RequestIsAborted = true;
                            break;
                        }

                        // The frame is disposed at the end of each pass, including passes that
                        // continue without writing it.
                        using (var frame = _queue.Dequeue(WaitAllTimeout))
                        {
                            if (frame == null)
                            {
                                // If the archive is finished and no frame was ever dequeued, a
                                // no-frames tag is sent; if it is finished and the queue is empty,
                                // an end-of-archive tag is sent, and either case ends the stream.
                                // In live mode an empty dequeue only counts toward the
                                // ten-in-a-row limit.
                                if (_archiveFramesProvider != null)
                                {
                                    if (_archiveFramesProvider.IsEndOfArchive() && _lastFrameTimestamp == DateTime.MinValue)
                                    {
                                        var noFramesTag = flvWriter.GetNoFramesTagBytes(DateTime.UtcNow);
                                        preparedOutputStream.Write(noFramesTag, 0, noFramesTag.Length, false);
                                        RequestIsAborted = true;
                                        break;
                                    }

                                    if (_archiveFramesProvider.IsEndOfArchive() && !_queue.HasData)
                                    {
                                        var brirarelEndOfArchiveTag = flvWriter.GetBrirarelEndOfArchiveTagBytes(DateTime.UtcNow);
                                        preparedOutputStream.Write(brirarelEndOfArchiveTag, 0, brirarelEndOfArchiveTag.Length, false);
                                        RequestIsAborted = true;
                                        break;
                                    }
                                }
                                noTimeoutsRowCnt++;
                                continue;
                            }

                            // Reset before the decoder check, so even frames dropped while waiting
                            // for an I-frame count as activity.
                            noTimeoutsRowCnt = 0;

                            // Any other frame type throws; the catch below logs it and ends the
                            // stream.
                            if (!frame.FrameWrapper.IsH264 && !frame.FrameWrapper.IsSoundFrame)
                            {
                                throw new Exception("Received wrong frame. Only H264 channels can be requested.");
                            }

                            // Set even for frames dropped below, so once any frame has been
                            // dequeued the no-frames tag is no longer chosen.
                            _lastFrameTimestamp = frame.FrameWrapper.TimeStamp;

                            // The first H.264 I-frame's SpecInitData is written once as the AVC
                            // decoder configuration record, and that same I-frame then goes on to
                            // be written as video; sound and other frames before it are skipped.
                            if (!_gotDecoderInfo)
                            {
                                if (frame.FrameWrapper.IsH264 &&
                                    frame.FrameWrapper.IsIFrame)
                                {
                                    _gotDecoderInfo = true;
                                    var decoderInformationInTags = McFlvWriter.GetAvcDecoderConfigurationRecord(((RawH264IFrame)frame.FrameWrapper.Frame).SpecInitData);
                                    preparedOutputStream.Write(decoderInformationInTags, 0, decoderInformationInTags.Length, false);
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            var timestamp = frame.FrameWrapper.TimeStamp;

                            if (frame.FrameWrapper.IsSoundFrame)
                            {
                                if (!TryWriteSoundFrame(preparedOutputStream, flvWriter, frame, timestamp))
                                {
                                    break;
                                }
                            }
                            else
                            {
                                if (!TryWriteVideoFrameWithTimestamp(preparedOutputStream, flvWriter, frame, timestamp))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including the H.264 rejection and the wrong-frame error, is
                    // logged and marks the request aborted, and Release still runs.
                    ErrorHandler.RegisterError(ex, "Exception in FLV Request Processor");
                    RequestIsAborted = true;
                }
                finally
                {
                    Release();
                }
            }
        }

        /// <summary>
        /// Converts the frame into a sound fragment that is disposed afterwards. A fragment of
        /// length up to 200 goes out as one tag and a longer one in slices; false means a write
        /// failed, and the caller then stops the loop.
        /// </summary>
        private bool TryWriteSoundFrame(PrioritizedWindowedNetworkStreamWriter windowedStreamWriter, McFlvWriter mcFlvWriter, FrameRef frame,
            DateTime frameTimestamp)
        {
            using (var soundFrameFragment = _soundFrameConverter.GetSoundFragment(frame))
            {
                if (soundFrameFragment.Length <= MaxSoundFragmentLenght)
                {
                    if (!TryWriteSoundFragment(windowedStreamWriter, mcFlvWriter, soundFrameFragment,
                        frameTimestamp))
                    {
                        return false;
                    }
                }
                else if (!TrySliceAndWriteSoundFrame(windowedStreamWriter, mcFlvWriter, soundFrameFragment,
                    frameTimestamp))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counts slices by ceiling division and spreads timestamps over WaitAllTimeout with
        /// integer division. For a fragment of length 450: 450 / 200 = 2 with remainder 50, so 3
        /// slices of 200, 200 and 50 starting at 0, 200 and 400, stamped at the frame time plus 0,
        /// 333 and 666 milliseconds, since 1000 / 3 = 333.
        /// </summary>
        private static bool TrySliceAndWriteSoundFrame(PrioritizedWindowedNetworkStreamWriter windowedStreamWriter, McFlvWriter mcFlvWriter,
            IReferencedBytes fragment, DateTime frameTimestamp)
        {
            var fragmentsCount = fragment.Length / MaxSoundFragmentLenght;
            if (fragment.Length % MaxSoundFragmentLenght != 0)
            {
                fragmentsCount++;
            }

            for (var i = 0; i < fragmentsCount; i++)
            {
                var sliceBegin = i * MaxSoundFragmentLenght;
                // The last slice takes whatever remains, so no slice runs past the fragment's end.
                var length = fragment.Length - sliceBegin > MaxSoundFragmentLenght ? MaxSoundFragmentLenght : fragment.Length - sliceBegin;

                using (var subData = fragment.CreateSubReferencedBytes(sliceBegin, length))
                {
                    var calculatedTimestamp = frameTimestamp.AddMilliseconds((i * (WaitAllTimeout / fragmentsCount)));
                    if (!TryWriteSoundFragment(windowedStreamWriter, mcFlvWriter, subData, calculatedTimestamp))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool TryWriteSoundFragment(PrioritizedWindowedNetworkStreamWriter windowedStreamWriter, McFlvWriter mcFlvWriter, IReferencedBytes fragment,
            DateTime frameTimestamp)
        {
            var soundTag = mcFlvWriter.GetSoundTagBytes(fragment, frameTimestamp);
            if (!windowedStreamWriter.Write(soundTag, 0, soundTag.Length, false))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each video frame is preceded by a separate timestamp tag with the same time. A failed
        /// write of either tag stops the stream, possibly after the timestamp tag was sent without
        /// its frame.
        /// </summary>
        private static bool TryWriteVideoFrameWithTimestamp(PrioritizedWindowedNetworkStreamWriter windowedStreamWriter, McFlvWriter mcFlvWriter, FrameRef frame,
            DateTime frameTimestamp)
        {
            var timestampTag = mcFlvWriter.GetBrirarelTimestampTagBytes(frameTimestamp);
            if (!windowedStreamWriter.Write(timestampTag, 0, timestampTag.Length, false))
            {
                return false;
            }

            var frameRefData = frame.FrameWrapper.UndecodedRefData;
            var isIFrame = frame.FrameWrapper.IsIFrame;
            var flvTag = mcFlvWriter.GetVideoTagBytes(frameRefData, isIFrame, frameTimestamp);
            if (!windowedStreamWriter.Write(flvTag, 0, flvTag.Length, false))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs from finally in both modes once parsing has passed, looking the real-time channel
        /// up again and calling FullDetachFrameQueue for FramesQueueId; the archive provider is
        /// disposed only when one was created.
        /// </summary>
        private void Release()
        {
            _gatewayRtChannelProvider.FindRealTimeCameraChannelForUser(GetRequestedChannelId(), CurrentUser).FullDetachFrameQueue(FramesQueueId);
            if (_archiveFramesProvider != null)
            {
                _archiveFramesProvider.Dispose();
            }
        }
    }
}
