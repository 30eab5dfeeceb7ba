/*
 * Streams a camera channel's raw frames over HTTP as a multipart/x-mixed-replace response, taking
 * them from either a live camera channel or an archive provider that both fill one shared queue.
 * ProcessRequest first parses and checks the request, then Initialize attaches the queue to the
 * live channel's video (and optionally sound) streams or creates an ArchiveFramesProvider that
 * writes into it. The loop waits on the queue's wait handle, dequeues each frame, prefixes it with
 * a boundary header giving content type, timestamp and length, and writes it out. It stops when a
 * write fails, inactivity lasts too long or the archive ends, and the finally block disposes the
 * queue and detaches the sources.
 */
using IRequestValidator = Gardalor.ClientServer.RequestValidator;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;

namespace SymeZo.RequestProcessors
{
    using System;
    using System.Text;
    using System.Threading;

    using Gardalor;
    using Gardalor.ClientServer;
    using Gardalor.Config;
    using Gardalor.IpSystem.Runtime;
    using Gardalor.NewArchive;
    using Gardalor.Queues;
    using Gardalor.RealTimeFrameProviding;

    using SymeZo.Codecs;
    using SymeZo.Interfaces;
    using IFrameConverter = ISoundConverter;
    using IResponse = ResponseStreamWriter;
    using IFrameDecodingService = FrameDecodingService;
    using ArchiveChannelOptions = ArchiveFramesParams;

    /// <inheritdoc />
    /// <summary>
    /// Сырой видеопоток
    /// </summary>
    [RawRequestProcessorRegInfo(RequestName = "video", NeedAuth = true,
        RequestProcessorType = typeof(RawCommonVideoRequestProcessor))]
    internal class RawCommonVideoRequestProcessor : CommonVideoChannelRequestProcessor
    {
        /// <summary>
        /// Used only in archive mode, where it is handed to the ArchiveFramesProvider created in
        /// Initialize.
        /// </summary>
        private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabricS;

        /// <summary>
        /// Queried by channel id and current user both in Initialize, to attach the queue, and
        /// again in _Release, to detach it.
        /// </summary>
        private readonly GatewayRtChannelProvider _channelProvider;

        /// <summary>
        /// Receives video and sound frames from whichever source is active; _Release sets it to
        /// null once the request has ended.
        /// </summary>
        private DependentAndSoundFrameQueue _queue;

        /// <summary>
        /// Stays MainStream unless the request asks for the alternative stream or the user's group
        /// may not receive the main stream.
        /// </summary>
        private StreamTypes _streamType = StreamTypes.MainStream;

        private ArchiveFramesProvider _archiveFramesProvider;

        private readonly IFrameConverter _soundFrameConverter;

        /// <inheritdoc />
        public RawCommonVideoRequestProcessor(IRequestValidator requestValidator, IAuthorizator authorizator,
            IFrameDecodingService frameDecodingService, IArchiveFramesReceiverFabric archiveFramesReceiverFabricS,
            IChannelsConfigReader channelsConfigReader, GatewayRtChannelProvider channelProvider) : base(
            requestValidator, authorizator, channelsConfigReader)
        {
            _archiveFramesReceiverFabricS = archiveFramesReceiverFabricS;
            _channelProvider = channelProvider;

            // Created here so that ProcessRequest can dispose it even when parameter parsing fails
            // before Initialize runs.
            _queue = new DependentAndSoundFrameQueue(MaxSoundQueueSize, 20);
            _soundFrameConverter = frameDecodingService.CreateSoundConverter();
        }


        #region Overrides of BaseRequestProcessor

        /// <inheritdoc />
        /// <summary>
        /// Вызывается после конструктора. Можно расширить в делоче.
        /// </summary>
        protected override void AfterConstruct()
        {
            // Chunked output because the stream has no known length; the boundary name must match
            // the "--myboundary" prefix written by GetHeaderForContent.
            Response.SendChunked = true;
            Response.ContentType = "multipart/x-mixed-replace; boundary=myboundary";

            Response.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
            Response.AddHeader("Pragma", "no-cache");
            // An Expires value in the past, together with the two headers above, keeps browsers
            // and proxies from caching any frame.
            Response.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
        }

        #endregion

        protected void Initialize()
        {
            if (!_isArchiveMode)
            {
                RealTimeCameraChannel channel =
                    _channelProvider.FindRealTimeCameraChannelForUser(SecChannel.Id, CurrentUser);
                if (channel == null)
                {
                    // Setting Finished makes the read loop in ProcessRequest exit at once, while
                    // its finally block still disposes the queue and runs _Release.
                    ResponseNoSuchChannel("Requested channel is not available");
                    Finished = true;
                    return;
                }

                // MainStream maps to SubStreamA and the alternative stream to SubStreamB; video
                // and sound use the same FramesQueueId, so one FullDetachFrameQueue call in
                // _Release removes both.
                channel.AttachFrameQueue(_streamType == StreamTypes.MainStream
                        ? Gardalor.IpDevices.ChannelStreamTypes.SubStreamA
                        : Gardalor.IpDevices.ChannelStreamTypes.SubStreamB,
                    FramesQueueId, _queue);

                if (NeedPlaySound)
                    channel.AttachFrameQueue(_streamType == StreamTypes.MainStream
                            ? Gardalor.IpDevices.ChannelStreamTypes.SoundMainStream
                            : Gardalor.IpDevices.ChannelStreamTypes.SoundAltStream,
                        FramesQueueId, _queue);
            }
            else
            {
                // The sound flag travels in the options, so in archive mode the provider itself
                // decides whether sound frames enter the queue.
                ArchiveChannelOptions archiveChannelOptions = new ArchiveChannelOptions(
                    SecChannel.Id, _archiveStartTime, CurrentUser, _archiveSpeed, _isForward, NeedPlaySound,
                    SearchTypes.Video);
                _archiveFramesProvider = new ArchiveFramesProvider(_archiveFramesReceiverFabricS, archiveChannelOptions,
                    _queue);
            }
        }

        protected void _Release()
        {
            // The channel is looked up even in archive mode; the detach runs only when the lookup
            // returns a channel.
            RealTimeCameraChannel channel = _channelProvider.FindRealTimeCameraChannelForUser(SecChannel.Id, CurrentUser);

            if (channel != null)
                channel.FullDetachFrameQueue(FramesQueueId);

            if (_archiveFramesProvider != null)
                _archiveFramesProvider.Dispose();
            _queue = null;
        }

        private static byte[] GetHeaderForContent(string contentType, int contentLength, DateTime timestamp)
        {
            // Encoding.Default uses the platform's default encoding, and the Timestamp line is
            // formatted with the current culture, so clients should read the BinaryTimestamp line,
            // the ToBinary value that DateTime.FromBinary restores exactly. The blank line ends
            // the part headers.
            return Encoding.Default.GetBytes(
                $"--myboundary\r\nContent-Type: {contentType}\r\nTimestamp: {timestamp}\r\nContent-Length: {contentLength}\r\nBinaryTimestamp: {timestamp.ToBinary()}\r\n\r\n");
        }

        private bool ParseInputParameters()
        {
            // Checks run in order and the first failure returns false; several of them, such as
            // the stream checks below, send an error response themselves.
            if (!BaseParseInputParameters())
                return false;
            ParseArchiveMode();
            if (_isArchiveMode && !ParseArchiveParams())
                return false;
            if (!ParsePluginName())
                return false;

            ParseSound();

            // Only the value "alternative", in any letter case, selects the alternative stream;
            // any other value leaves the main stream.
            if (RequestValues.ContainsKey("streamtype") &&
                string.Compare(RequestValues["streamtype"], "alternative",
                    StringComparison.OrdinalIgnoreCase) == 0)
                _streamType = StreamTypes.AlternativeStream;
            // In live mode a group whose CanReceiveMainStream is null or false is forced onto the
            // alternative stream even if the main one was asked for; a user without a group keeps
            // the requested stream.
            if (!_isArchiveMode && CurrentUser?.Group != null)
            {
                bool? canReceiveMainStream = CurrentUser.Group.CanReceiveMainStream;
                if (canReceiveMainStream == null || canReceiveMainStream == false)
                    _streamType = StreamTypes.AlternativeStream;
            }

            // Because the group downgrade above is skipped in archive mode, only an explicit
            // streamtype=alternative reaches this rejection.
            if (_isArchiveMode && _streamType == StreamTypes.AlternativeStream)
            {
                ResponseNoSuchChannel("Alternative stream is not available in archive mode");
                return false;
            }
            // A user forced onto the alternative stream is also rejected here when the channel has
            // no alternative stream.
            if (!_isArchiveMode && _streamType == StreamTypes.AlternativeStream && !SecChannel.UseAlternativeStream)
            {
                ResponseNoSuchChannel("Requested channel has no alternative stream");
                return false;
            }

            // Access is checked only after the stream type is final.
            if (!CheckAccess())
                return false;

            ParseIsLocalRequest();

            return true;
        }

        /// <summary>
        ///     Обработка запроса
        /// </summary>
        public override void ProcessRequest()
        {
            if (!ParseInputParameters())
            {
                // The loop and its finally block never run on this path, so the queue is disposed
                // here.
                _queue.Dispose();
                return;
            }

            Request.InputStream.Close();
            WaitHandle dataWaitHandle = _queue.GetWaitHandle();
            int noActivityIters = 0;
            using (IResponse response =
                new ResponseStreamWriterFactory().CreateWriter(Response.OutputStream,
                    IsLocalRequest
                        ? 1
                        : 3, 0))
            {
                try
                {
                    Initialize();

                    while (!Finished)
                    {
                        // The counter grows only on timeouts and is reset when a frame arrives;
                        // with the post-increment, Finished is set on the 51st timeout in a row,
                        // about 51 seconds at 1000 ms each. A Dequeue is still attempted after
                        // each timeout.
                        if (!dataWaitHandle.WaitOne(WaitAllTimeout))
                            if (noActivityIters++ >= WaitActivityMaxCnt)
                                Finished = true;

                        using (FrameRef obj = _queue.Dequeue())
                        {
                            if (obj == null)
                            {
                                // End of archive is reported only once the provider is exhausted
                                // and the queue is drained; in live mode an empty dequeue just
                                // waits again.
                                if (_archiveFramesProvider != null &&
                                    _archiveFramesProvider.IsEndOfArchive() &&
                                    !_queue.HasData)
                                {
                                    byte[] msg = GetMessageWithHtml("End of archive");
                                    response.Write(msg, 0, msg.Length, false);

                                    break;
                                }

                                continue;
                            }

                            noActivityIters = 0;

                            IReferencedBytes fragment = obj.FrameWrapper.IsSoundFrame ? _soundFrameConverter.GetSoundFragment(obj) : GetVideoFragment(obj); // только кадры на чтение! ссылку на кадр хранить нельзя - критическая ошибка, вызывает загрузку CPU на 100% настороннего потока и тормоза.
                            // Frames for which no fragment can be made are skipped without ending
                            // the stream.
                            if (fragment == null)
                                continue;

                            byte[] headers = GetHeaderForFragment(obj, fragment);

                            // Header and payload are copied into one new buffer so each frame goes
                            // out in a single Write call.
                            ReusableArray<byte> serializedFragment = new ReusableArray<byte>(
                                new byte[headers.Length + fragment.Length]);
                            Buffer.BlockCopy(headers, 0, serializedFragment.Data, serializedFragment.Offset,
                                headers.Length);
                            Buffer.BlockCopy(fragment.Buffer, fragment.Offset, serializedFragment.Data,
                                serializedFragment.Offset + headers.Length, fragment.Length);

                            // A failed write, for example after the client disconnects, ends the
                            // loop.
                            if (!response.Write(serializedFragment.Data, serializedFragment.Offset,
                                serializedFragment.Length, false))
                                Finished = true;
                        }
                    }
                }
                catch (System.Net.HttpListenerException)
                {
                    Log($"{this}: BeginWrite HttpListenerException.");
                }
                catch (NullReferenceException)
                {
                    Log($"{this}: BeginWrite NullReferenceException.");
                }
                finally
                {
                    // The queue is disposed before _Release sets the field to null.
                    _queue.Dispose();
                    _Release();
                }
            }
        }

        private static byte[] GetHeaderForFragment(FrameRef obj, IReferencedBytes fragment)
        {
            // Returns null when either the frame or its wrapper is missing.
            if (obj == null)
                return null;
            RawFrameWrapper rawFrame = obj.FrameWrapper;
            if (rawFrame == null)
                return null;
            return GetHeaderForContent(GetContentType(rawFrame), fragment.Length, rawFrame.TimeStamp);
        }

        private static string GetContentType(RawFrameWrapper rawFrame)
        {
            // Sound is checked first, then H.264, HEVC and MPEG-4; any other video frame is
            // labelled as JPEG. For example, an HEVC frame that is not an I-frame gives "video,
            // hevc, P-frame".
            if (rawFrame.IsSoundFrame)
                return "audio, PCMU";
            if (rawFrame.IsH264)
                return rawFrame.IsIFrame ? "video, h264, I-frame" : "video, h264, P-frame";
            if (rawFrame.IsHevc())
                return rawFrame.IsIFrame ? "video, hevc, I-frame" : "video, hevc, P-frame";
            if (rawFrame.IsMpeg4())
                return rawFrame.IsIFrame ? "video, mpeg4, I-frame" : "video, mpeg4, P-frame";
            return "image/jpeg";
        }

        private static IReferencedBytes GetVideoFragment(FrameRef obj)
        {
            // Returns the frame's undecoded bytes as they are; no decoding happens for video.
            return obj?.FrameWrapper.UndecodedRefData;
        }

        /// <summary>
        /// Milliseconds that WaitOne waits for a frame on each loop pass.
        /// </summary>
        private const int WaitAllTimeout = 1000;

        /// <summary>
        /// Number of consecutive empty waits tolerated before the stream is ended.
        /// </summary>
        private const int WaitActivityMaxCnt = 50;
    }
}
