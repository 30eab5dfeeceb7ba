/*
 * Serves one camera channel to an HTTP client as a never-ending multipart JPEG stream, live or
 * replayed from the archive, with optional sound parts mixed in. ProcessRequest checks the query
 * (mode, speed, starttime, channel or channelid, sound), the server state, the channel config and
 * the user's rights, then feeds one queue either from the real-time camera channel or from an
 * archive player's callback. A send loop waits on that queue, puts a boundary header before each
 * frame and writes it, stopping on a failed write, the stop flag or too many idle waits.
 * ProcessRequest relies on SetResponseHeaders having run first, because that method creates the
 * queue.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Localization;
using CommonTools.DataQueue;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;
using ResponseWriter = Gardalor.ClientServer.SoundResponseWriter;
using ResponseHeaders = Gardalor.ClientServer.SoundResponseHeaders;
#endregion

[Obsolete("Устарело от 11.07.2012. Для совместимости", false)]
[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "mjpeg",
    RequestProcessorType = typeof (MjpegRequestProcessor))]
internal class MjpegRequestProcessor : RequestProcessorBase
{
    /// <summary>
    /// Wait for one loop cycle, in milliseconds; times MaxQueuedFrames it also gives the writer's
    /// timeout: 1000 * 25 = 25000.
    /// </summary>
    private const int Conditiontimeout = 1000;
    /// <summary>
    /// Written before every part; the text after the leading "--" must match the boundary named in
    /// MjpegContentType.
    /// </summary>
    private const string boundaryString = "--myboundary";
    /// <summary>
    /// Number of sessions now inside the send loop; it is changed only through Interlocked,
    /// incremented before the queues are attached and decremented in the loop's finally block.
    /// </summary>
    private static int rngTrans;

    private readonly PlatformServicesProvider _platformServicesProvider;
    private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
    private readonly IAuthorizator _authorizator;
    private readonly IChannelsConfigReader _channelsConfigReader;

    /// <summary>
    /// Set to 1 in SetResponseHeaders and passed as the int argument of the writer factory.
    /// </summary>
    private byte lastRequestedFrameSeqNum;
    protected ResponseWriter responseWriter;
    protected ResponseHeaders responseHeaders;
    /// <summary>
    /// Volatile, so a value set by the archive callback is seen by the send loop's next check.
    /// </summary>
    private volatile bool _stopRequested;
    /// <summary>
    /// Points at the same queue as _externalLoopKeepAliveQueueReader: the attach methods fill that
    /// field, and the loop reads through this one.
    /// </summary>
    protected IQueueReader<FrameRef> QueueReader;
    /// <summary>
    /// Created in SetResponseHeaders and set to null in DetachFrameQueues, so it belongs to a
    /// single session.
    /// </summary>
    private DependentFrameQueue _externalLoopKeepAliveQueueReader;
    private ArchiveFrameSource _archiveFramesReceiver;
    private User _currentUser;
    private Guid _channelId;
    private bool _soundEnabled;
    private bool _isArchive;
    /// <summary>
    /// Parsed from starttime and turned into UTC before it reaches the archive player.
    /// </summary>
    private DateTime _startTime;
    /// <summary>
    /// Defaults to 1; a value of 2 or more also sets one of the flags passed to Play.
    /// </summary>
    private double _speed;
    private readonly ISoundConverter _audioCodecWorker;

    public static int ActiveSessionCount
    {
        get { return rngTrans; }
    }

    /// <summary>
    /// Number of consecutive timed-out waits, with data still queued, that ends the session.
    /// </summary>
    protected int MaxQueuedFrames = 25;
    /// <summary>
    /// Number of consecutive timed-out waits of any kind that ends the session: 50 * 1000 ms gives
    /// about 50 seconds without a frame.
    /// </summary>
    protected int MaxIdleCycles = 50;

    /// <summary>
    /// Конструктор
    /// </summary>
    public MjpegRequestProcessor(PlatformServicesProvider platformServicesProvider,
        FrameDecodingService frameDecodingService,
        IArchiveFramesReceiverFabric archiveFramesReceiverFabric,
        IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
    {
        _platformServicesProvider = platformServicesProvider;
        _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
        _authorizator = authorizator;
        _channelsConfigReader = channelsConfigReader;
        // Used in the loop to turn each sound frame into the bytes that are sent; a null result
        // drops that frame.
        _audioCodecWorker = frameDecodingService.CreateSoundConverter();
    }

    /// <summary>
    /// Обработка запроса без дополнительных действий
    /// </summary>
    protected override void SetResponseHeaders()
    {
        lastRequestedFrameSeqNum = 1;
        // Both the live channel and the archive callback enqueue into this queue, so the send loop
        // handles the two modes the same way.
        _externalLoopKeepAliveQueueReader = new DependentFrameQueue(10, 5000, false);
        QueueReader = _externalLoopKeepAliveQueueReader;
        // The stream has no known length, so the body is sent chunked.
        HttpResponse.SendChunked = true;
        HttpResponse.ContentType = MjpegContentType;
        // These three headers stop browsers and proxies from caching the stream, so a client never
        // gets an old picture.
        HttpResponse.Headers["Cache-Control"] = "no-cache,no-store,max-age=0,must-revalidate";
        HttpResponse.Headers["Pragma"] = "no-cache";
        HttpResponse.Headers["Expires"] = "Sat, 26 Jul 1997 05:00:00 GMT";
    }

    /// <summary>
    /// Прикрепление потоков к камерам
    /// </summary>
    protected void AttachFrameQueues()
    {
        // The live stream attaches sub-stream A, and audio if it is enabled, under the same
        // _queueId that DetachFrameQueues later uses to remove them.
        if (!_isArchive)
        {
            var cameraChannel = ServerContext.GetServerRealTimeCameraChannel(_channelId);
            cameraChannel.AttachFrameQueue(ChannelStreamTypes.SubStreamA, _queueId, _externalLoopKeepAliveQueueReader);
            if (_soundEnabled)
            {
                cameraChannel.AttachFrameQueue(ChannelStreamTypes.Audio, _queueId, _externalLoopKeepAliveQueueReader);
            }
        }
        else
        {
            // In archive mode frames come through the callback below rather than from a camera
            // channel.
            _archiveFramesReceiver = new ArchiveFrameSource(_archiveFramesReceiverFabric, _channelId, _currentUser, null, false);
            _archiveFramesReceiver.SubscribeFramesReceived(_archiveFramesReceiver_NewFrame);

            // Starts playback at _startTime with _speed; the flag passed as _speed >= 2 is true
            // for speeds of 2 or more.
            _archiveFramesReceiver.Play(true, _speed, true, false, FramesDefaults.DefaultFramesCount,
                _startTime,
                _speed >= 2, false, false, default(SearchTypes));
        }
    }

    /// <summary>
    /// When FrameTime has a value, a copy of the frame is enqueued and the stop flag is set, so the
    /// send loop ends at its next check. Separately, each video frame is enqueued as a copy.
    /// Exceptions are logged and not rethrown, so they never reach the archive source.
    /// </summary>
    void _archiveFramesReceiver_NewFrame(Guid arg1, FrameMessage framewrapper)
    {
        try
        {
            if (framewrapper.FrameTime.HasValue)
            {
                _stopRequested = true;
                _externalLoopKeepAliveQueueReader.Enqueue(framewrapper.frame.GetCopy());
            }

            if (RawFramesExtensions.IsVideoFrame(framewrapper.frame.FrameWrapper))
                _externalLoopKeepAliveQueueReader.Enqueue(framewrapper.frame.GetCopy());
        }
        catch (Exception e)
        {
            LoggerFactory.LogErrorWithMessage(e, "Error in recieving frames from archive");
        }
    }

    /// <summary>
    /// Always false, so the loop ends only through _stopRequested.
    /// </summary>
    protected bool IsAborted
    {
        get { return false; }
    }

    /// <summary>
    /// Отсоединение потоков от камер
    /// </summary>
    protected void DetachFrameQueues()
    {
        // The camera channel is looked up even for archive sessions; the null check covers a
        // channel that is not present.
        var cameraChannel = ServerContext.GetServerRealTimeCameraChannel(_channelId);
        if (cameraChannel != null)
        {
            cameraChannel.DetachFrameQueue(ChannelStreamTypes.SubStreamA, _queueId);
            if (_soundEnabled)
            {
                cameraChannel.DetachFrameQueue(ChannelStreamTypes.Audio, _queueId);
            }
        }

        if (_archiveFramesReceiver != null)
        {
            // Stopping, disposing and clearing the field makes a second call do nothing for the
            // archive part.
            _archiveFramesReceiver.Stop();
            _archiveFramesReceiver.Dispose();
            _archiveFramesReceiver = null;
        }

        _externalLoopKeepAliveQueueReader = null;
    }
    /// <summary>
    /// Создает заголовок перед кадром
    /// </summary>
    /// <param name="data">Кадр</param>
    /// <param name="time">Значение временных штампов от камеры видеонаблюдения</param>
    private static byte[] PrepareFrame(IReferencedBytes data, DateTime time)
    {
       // Builds the part header: the boundary, the type, the camera timestamp in the current
       // culture's default format, the Content-Length and a blank line. The client reads exactly
       // Content-Length bytes after the header, so for a 5000-byte JPEG the header says
       // "Content-Length: 5000".
       return Encoding.Default.GetBytes(string.Format(
                        "{0}\r\n" +
                        "Content-Type: image/jpeg\r\n" +
                        "Timestamp: {1}\r\n" +
                        "Content-Length: {2}\r\n" +
                        "\r\n",
                        boundaryString,
                        time,
                        data.Length));
    }

    /// <summary>
    /// Создает заголовок перед звуком
    /// </summary>
    /// <param name="data">Кадр</param>
    /// <param name="time">Значение временных штампов от камеры видеонаблюдения</param>
    private static byte[] PrepareSoundFrame(IReferencedBytes data, DateTime time)
    {
        // Same layout as PrepareFrame, but it labels the part as PCMU audio.
        return Encoding.Default.GetBytes(string.Format(
                        "{0}\r\n" +
                        "Content-Type: audio, PCMU\r\n" +
                        "Timestamp: {1}\r\n" +
                        "Content-Length: {2}\r\n" +
                        "\r\n",
                        boundaryString,
                        time,
                        data.Length));
    }

    /// <summary>
    /// Запросить обработку
    /// </summary>
    public override void ProcessRequest()
    {
        // A request whose raw URL has no query at all is refused.
        if (HttpRequestContext.RawUrl.IndexOf('?') == -1)
        {
            AbortConnect("Params required");
            return;
        }

        // Only mode=archive, in any letter case, selects the archive; any other value or no mode
        // gives the live stream.
        if (RequestUriQueryBag.ContainsKey("mode") &&
            string.Compare(RequestUriQueryBag["mode"], "archive", StringComparison.InvariantCultureIgnoreCase) == 0)
        {
            _isArchive = true;
        }

        if (_isArchive)
        {
            _speed = 1;
            if (RequestUriQueryBag.ContainsKey("speed"))
                try
                {
                    // Parsed with en-US rules, so "0.5" reads as one half whatever the server's
                    // culture is; any parse error refuses the request.
                    _speed = double.Parse(RequestUriQueryBag["speed"], new CultureInfo("en-US"));
                }
                catch
                {
                    AbortConnect("Parsing Speed parameter has failed");
                    return;
                }

            // The archive has no default start, so starttime is required in this mode.
            if (!RequestUriQueryBag.ContainsKey("starttime"))
            {
                AbortConnect("Parameter StartTime should be determined in URL query");
                return;
            }
            if (!DateTime.TryParse(RequestUriQueryBag["starttime"], out _startTime))
            {
                AbortConnect("Parsing StartTime parameter has failed");
                return;
            }
            _startTime = _startTime.ToUniversalTime(); // Archive need UTC
        }

        string shortname = null;
        // At least one of channel or channelid is required; when both are given, channelid wins
        // and the name is ignored.
        if (!RequestUriQueryBag.ContainsKey("channel") && !RequestUriQueryBag.ContainsKey("channelid"))
        {
            AbortConnect("Channel name or id should be determined in URL query");
            return;
        }
        if (RequestUriQueryBag.ContainsKey("channelid"))
        {
            try
            {
                _channelId = Guid.Parse(RequestUriQueryBag["channelid"]);
            }
            catch
            {
                AbortConnect("Parsing Channelid parameter has failed");
                return;
            }
        }
        else
        {
            shortname = RequestUriQueryBag["channel"];
        }

        // Only sound=on, in any letter case, asks for sound, and it is used only if the channel's
        // config has sound on as well.
        var soundEnabled = false;
        if (RequestUriQueryBag.ContainsKey("sound"))
        {
            soundEnabled = (string.Compare(RequestUriQueryBag["sound"], "on",
                StringComparison.InvariantCultureIgnoreCase) == 0);
        }
        // Streams are served only while the server is Started; the error text gives the state's
        // localized description.
        if (ServerContext.GetState() != ServerStates.Started)
        {
            AbortConnect("Server state is not active. State is: " + GetEnumDescription(
                ServerContext.GetState()));
            return;
        }


        SecChannel channel;
        // A name is matched by exact ordinal comparison against the configured channels; an id
        // goes through FindChannelConfig.
        if (shortname != null && _channelId == Guid.Empty)
        {
            channel = _channelsConfigReader.SecChannels.FirstOrDefault(
                x => String.CompareOrdinal(x.Name, shortname) == 0);
            if (channel != null)
            {
                _channelId = channel.Id;
            }
        }
        else
        {
            channel = _channelsConfigReader.FindChannelConfig(_channelId).ChDef;
        }

        
        if (channel == null)
        {
            AbortConnect("Channel is not found");
            return;
        }
        if (channel.IsDisabled)
        {
            AbortConnect("Channel is disabled. Check your configuration");
            return;
        }

        var accessDenied = false;

        // Archive playback and the live stream are checked against separate rights for the same
        // channel.
        if (_isArchive)
        {
            if (!_authorizator.IsGrantedArchiveForUser(CurrentUser, _channelId))
            {
                accessDenied = true;
            }
        }
        else
        {
            if (!_authorizator.IsGrantedRtForUser(CurrentUser, _channelId))
            {
                accessDenied = true;
            }
        }

        if (accessDenied)
        {
            AbortConnect("Access denied");
            return;
        }

        if (soundEnabled && channel.IsSoundOn)
        {
            _soundEnabled = true;
        }


        // The request body is not used, so the input stream is closed before streaming starts.
        HttpRequestContext.InputStream.Close();

        QueueReader.IsClientServerQueue = true;
        // The wait handle is taken once here and reused on every cycle of the loop.
        var handle = QueueReader.GetWaitHandle();

        using (var stream = _platformServicesProvider.GetWriterFactory().CreateWriter(HttpResponse.OutputStream, (int)lastRequestedFrameSeqNum, Conditiontimeout * MaxQueuedFrames))
        {
            var responseCounter = 0;
            // The increment comes before try, so the decrement in finally always balances it.
            Interlocked.Increment(ref rngTrans);
            try
            {
                AttachFrameQueues();
                var framesInQueueCounter = 0;

                while (!IsAborted && !_stopRequested)
                {
                    // After a successful wait both idle counters reset; a null dequeue just starts
                    // the next wait.
                    if (handle.WaitOne(Conditiontimeout) && !_stopRequested)
                    {
                        framesInQueueCounter = 0;
                        responseCounter = 0;

                        var frameRef = QueueReader.Dequeue();
                        if (frameRef == null) continue;

                        IReferencedBytes fragment;
                        // A sound frame goes through the converter; a video frame is sent as its
                        // undecoded bytes unchanged.
                        if (RawFramesExtensions.IsSoundFrame(frameRef.FrameWrapper))
                        {
                            fragment = _audioCodecWorker.GetSoundFragment(frameRef);
                            if (fragment == null)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            fragment = frameRef.FrameWrapper.UndecodedRefData;
                        }
                        // Every frame that is not video gets the audio header.
                        var header = RawFramesExtensions.IsVideoFrame(frameRef.FrameWrapper)
                                            ? PrepareFrame(fragment, frameRef.FrameWrapper.TimeStamp)
                                            : PrepareSoundFrame(fragment, frameRef.FrameWrapper.TimeStamp);
                        
                        // The header and the payload are joined so that each part goes out in one
                        // Write; a 90-byte header and a 5000-byte JPEG give a 5090-byte array.
                        var extended = new byte[header.Length + fragment.Length];
                        Buffer.BlockCopy(header, 0, extended, 0, header.Length);
                        Buffer.BlockCopy(fragment.Buffer, fragment.Offset, extended, header.Length, fragment.Length);

                        // A false result from Write ends the session.
                        if (!stream.Write(extended, 0, extended.Length, false))
                        {
                            _stopRequested = true;
                        }
                    }
                    else
                    {
                        // On a timeout the queue counter grows only if data is still waiting,
                        // while responseCounter grows on every timeout.
                        if (QueueReader.HasData)
                        {
                            ++framesInQueueCounter;
                        }
                        ++responseCounter;
                    }

                    // With the defaults, 25 timeouts in a row with data still queued end the
                    // session.
                    if (framesInQueueCounter >= ( MaxQueuedFrames))
                    {
                        _stopRequested = true;
                    }

                    //Если долго не получаем ответ, отсоединяем обработчик
                    if (responseCounter >= (MaxIdleCycles))
                    {
                        _stopRequested = true;
                    }
                }
                return;
            }
            catch (HttpListenerException)
            {
                // Only these two exception types are logged and end the session quietly; any other
                // exception leaves the method after the finally block.
                ErrorLogger.LogError("BeginWrite HttpListenerException.");
                return;
            }
            catch (NullReferenceException)
            {
                ErrorLogger.LogError("BeginWrite NullReferenceException.");
                return;
            }
            finally
            {
                // Cleanup order: the session count goes down, the queue is disposed, and then the
                // queues are detached from their sources.
                Interlocked.Decrement(ref rngTrans);
                QueueReader.Dispose();
                DetachFrameQueues();
            }
        }
    }

    /// <summary>
    /// Returns the enum value's Description attribute text, or its name when there is none,
    /// translated by the localization manager.
    /// </summary>
    private static string GetEnumDescription(Enum e)
    {
        string desc = GetEnumDescriptionInternal(e);
        return LocalizationManager.Instance.Translate(desc);
    
    }


    private static string GetEnumDescriptionInternal(Enum e)
    {
        var fi = e.GetType().GetField(e.ToString());

        var attrs = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

        return (attrs.Length > 0) ? ((DescriptionAttribute)attrs[0]).Description : e.ToString();
    }

    /// <summary>
    /// One id per processor instance, used as the key both to attach and to detach.
    /// </summary>
    private readonly Guid _queueId = Guid.NewGuid();

    /// <summary>A stream of JPEG pictures (and sound) in parts, each after the boundary the send loop writes.</summary>
    private const string MjpegContentType = "multipart/x-mixed-replace; boundary=myboundary";

    // The query, the refusal and the user as this processor names them: the base's own.
    private System.Collections.Generic.Dictionary<string, string> RequestUriQueryBag => QueryParameters;

    /// <summary>
    /// Sends the error through the base class; every caller returns right after it.
    /// </summary>
    private void AbortConnect(string message) => SendError(message);

    /// <summary>
    /// Evaluated on each access, so every read calls TryGetAuthenticatedUser again.
    /// </summary>
    private User CurrentUser => _authorizator.TryGetAuthenticatedUser(ChannelAccessContext);
}
