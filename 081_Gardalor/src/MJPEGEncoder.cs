/*
 * Serves one channel as a multipart JPEG HTTP response, live or from the archive, optionally
 * interleaving PCMU sound parts. Process validates the query, resolves the channel by id or name,
 * and checks server state, channel state and user rights. It then attaches a DependentFrameQueue
 * either to the real-time camera channel or to an archive frames receiver. A loop waits on the
 * queue's handle, prefixes each frame with a part header and writes it through a socket writer
 * until a write fails or too many waits time out. Process relies on SetupResponse having created
 * the queue, and its finally block disposes the queue and detaches every source.
 */
using System;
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
using CommonTools.DataQueue;

[RawRequestProcessorRegInfo(RequestName = "mjpeg", 
    RequestProcessorType = typeof(MJPEGEncoder), NeedAuth = true)]
[Obsolete("Устарело от 11.07.2012. Для совместимости", false)]
internal class MJPEGEncoder : RequestProcessorBase
{
    private readonly ArchiveFramesReceiverFactory _ArchiveFramesReceiverFabric;
    private readonly IAuthorizator _authorizator;
    private readonly IChannelsConfigReader _channelsConfigReader;
    /// <summary>
    /// Set to 1 in SetupResponse and passed to the socket writer factory as the client version.
    /// </summary>
    private byte _ClientVersion;

    /// <summary>
    /// Milliseconds per wait on the queue handle. Multiplied by maxPendingWaits it also gives the
    /// writer's limit: 1000 * 25 = 25000.
    /// </summary>
    private const int FramesProvisionTimeLimitForSocket = 1000;

    protected IFrameParser _frameParser;
    protected IFrameSerializer _frameSerializer;
    /// <summary>
    /// Volatile because the archive receiver's callback can set it while the loop in Process reads
    /// it.
    /// </summary>
    private volatile bool _disconnected;
    protected IQueueReader<FrameRef> QueueReader;
    private DependentFrameQueue _DependentQueue;
    private IArchiveFramesReceiver _ArchiveFramesReceiver;
    private User _currentUser;
    private Guid _channelId;
    private bool _isSoundOn;
    private bool _isArch;
    private DateTime _playStart;
    private double _playSpeed;
    /// <summary>
    /// Shared by all instances; changed only with Interlocked in Process and read through
    /// ActiveClientCount.
    /// </summary>
    private static int _clientsCount;
    private readonly ISoundConverter _soundConverter;

    public static int ActiveClientCount => _clientsCount;

    /// <summary>
    /// Both limits count consecutive timed-out waits. This one counts only waits where the queue
    /// still reports data; maxTimeouts counts any kind. Reaching either ends the stream.
    /// </summary>
    protected int maxPendingWaits = 25;
    protected int maxTimeouts = 50;

    /// <summary>
    /// Per-instance key under which the queue is attached to and detached from the real-time
    /// channel streams.
    /// </summary>
    private readonly Guid _client = Guid.NewGuid();

    public MJPEGEncoder(FrameDecodingService frameDecodingService, ArchiveFramesReceiverFactory archiveFramesReceiverFabric,
        IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader)
    {
        _ArchiveFramesReceiverFabric = archiveFramesReceiverFabric;
        _authorizator = authorizator;
        _channelsConfigReader = channelsConfigReader;
        _soundConverter = frameDecodingService.GetSoundConverter();
    }

    protected override void SetupResponse()
    {
        _ClientVersion = 1;
        _DependentQueue = new DependentFrameQueue(10, 5000, false);
        // QueueReader is the same queue object, seen through its reader interface.
        QueueReader = _DependentQueue;

        HttpResponse.SendChunked = true;
        HttpResponse.ContentType = FramesDefaults.MjpegContentType;

        // These headers disable caching so every request gets a fresh stream.
        HttpResponse.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
        HttpResponse.AddHeader("Pragma", "no-cache");
        HttpResponse.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
    }

    protected void AttachQueues()
    {
        // Live mode attaches one queue to the default stream and, with sound, to the audio stream
        // too, so both kinds of frames arrive mixed.
        if (!_isArch)
        {
            var realTimeChannel = GatewayLocatorFactory.GetServerRealTimeCameraChannel(_channelId);
            realTimeChannel.AttachFrameQueue(ChannelStreamTypes.Default, _client, _DependentQueue);

            if (_isSoundOn)
            {
                realTimeChannel.AttachFrameQueue(ChannelStreamTypes.Audio, _client, _DependentQueue);
            }
        }
        else
        {
            _ArchiveFramesReceiver = new ArchiveFramesReceiver(_ArchiveFramesReceiverFabric, _channelId, _currentUser,
                (string) null, false);
            // The receiver pushes frames into ReceiveArchInternal. Playback then starts at
            // _playStart and _playSpeed; a speed of 2 or more passes true for the argument after
            // the start time.
            _ArchiveFramesReceiver.BeginFramesProviding(delegate(Guid indicator, FrameMessage frame) { ReceiveArchInternal(frame); });

            _ArchiveFramesReceiver.Play(true, _playSpeed, true, false,
                FramesDefaults.DefaultArchiveType,
                _playStart, _playSpeed >= 2, false, false, default(SearchTypes));
        }
    }

    private void ReceiveArchInternal(FrameMessage f)
    {
        try
        {
            if (f.FrameResult.HasValue)
            {
                // A frame carrying a FrameResult sets _disconnected, which stops the loop in
                // Process.
                _disconnected = true;
                _DependentQueue.Enqueue(((DataFrameMessage) f).frame.GetCopy());
            }
            // Only video frames from the archive are queued, so archive streams carry no sound
            // parts.
            if (((DataFrameMessage) f).frame.FrameWrapper.IsVideoFrame())
            {
                _DependentQueue.Enqueue(((DataFrameMessage) f).frame.GetCopy());
            }
        }
        catch (Exception ex)
        {
            // Errors are logged here and not propagated to the receiver's callback.
            AppLog.Error(ex, "Error in recieving frames from archive");
        }
    }

    /// <summary>
    /// Always false, so the loop ends only through _disconnected.
    /// </summary>
    protected bool IsAborted => false;

    /// <summary>
    /// Detaches both stream types by client key, stops and disposes any archive receiver, and drops
    /// the queue reference. It runs in the finally block of Process after the queue is disposed.
    /// </summary>
    protected void DetachQueues()
    {
        var realTimeChannel = GatewayLocatorFactory.GetServerRealTimeCameraChannel(_channelId);
        if (realTimeChannel != null)
        {
            realTimeChannel.DetachFrameQueue(ChannelStreamTypes.Default, _client);

            if (_isSoundOn)
            {
                realTimeChannel.DetachFrameQueue(ChannelStreamTypes.Audio, _client);
            }
        }

        if (_ArchiveFramesReceiver != null)
        {
            _ArchiveFramesReceiver.Stop();
            _ArchiveFramesReceiver.Dispose();
            _ArchiveFramesReceiver = null;
        }

        _DependentQueue = null;
    }

    /// <summary>
    /// The timestamp uses current-culture formatting, and Content-Length is the payload length so
    /// the client knows how many JPEG bytes follow.
    /// </summary>
    private static byte[] GetHeader(IReferencedBytes f, DateTime t) =>
        Encoding.Default.GetBytes(
            $"--myboundary\r\nContent-Type: image/jpeg\r\nTimestamp: {t}\r\nContent-Length: {f.Length}\r\n\r\n");

    /// <summary>
    /// Same part layout as GetHeader, labelled as PCMU audio.
    /// </summary>
    private static byte[] GetSoundHeader(IReferencedBytes f, DateTime t) =>
        Encoding.Default.GetBytes(
            $"--myboundary\r\nContent-Type: audio, PCMU\r\nTimestamp: {t}\r\nContent-Length: {f.Length}\r\n\r\n");

    public override void Process()
    {
        // A URL without a query string is rejected before any parameter lookup.
        if (_rawRequest.RawUrl.IndexOf('?') == -1)
        {
            ResponseWithError("Params required");
            return;
        }

        string archive;
        // Any mode other than archive, compared case-insensitively, leaves the request in live
        // mode.
        if (_params.TryGetValue("mode", out archive) &&
            string.Compare(archive, "archive", StringComparison.InvariantCultureIgnoreCase) == 0)
        {
            _isArch = true;
        }

        if (_isArch)
        {
            _playSpeed = 1;

            string speed;
            if (_params.TryGetValue("speed", out speed))
            {
                try
                {
                    // Parsed with en-US culture, so a dot is the decimal separator: speed=0.5
                    // gives half speed. A malformed value ends the request.
                    _playSpeed = double.Parse(speed, new System.Globalization.CultureInfo("en-US"));
                }
                catch
                {
                    ResponseWithError("Parsing Speed parameter has failed");
                    return;
                }
            }

            string start;
            if (!_params.TryGetValue("starttime", out start))
            {
                ResponseWithError("Parameter StartTime should be determined in URL query");
                return;
            }

            if (!DateTime.TryParse(start, out _playStart))
            {
                ResponseWithError("Parsing StartTime parameter has failed");
                return;
            }

            // Parsed in the current culture, then converted to UTC, so a start time without a zone
            // is taken as local time.
            _playStart = _playStart.ToUniversalTime();
        }

        string channelName = null;

        string name;
        string id;
        // Either parameter is enough; when both are given, channelid wins because it is checked
        // first below.
        if (!_params.TryGetValue("channel", out name) && !_params.TryGetValue("channelid", out id))
        {
            ResponseWithError("Channel name or id should be determined in URL query");
            return;
        }

        if (_params.ContainsKey("channelid"))
        {
            try
            {
                _channelId = Guid.Parse(_params["channelid"]);
            }
            catch
            {
                ResponseWithError("Parsing Channelid parameter has failed");
                return;
            }
        }
        else
        {
            channelName = _params["channel"];
        }

        bool isSoundOn = false;
        if (_params.ContainsKey("sound"))
        {
            isSoundOn = string.Compare(_params["sound"], "on", StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        if (GatewayLocatorFactory.GetServerState() != ServerStates.Active)
        {
            ResponseWithError($"Server state is not active. State is: {GatewayLocatorFactory.GetServerState().ToLogString()}");
            return;
        }

        SecChannel channelDef = null;
        if (channelName != null && _channelId == Guid.Empty)
        {
            // Ordinal, case-sensitive name match. An unknown name leaves channelDef null and leads
            // to "Channel is not found".
            channelDef = _channelsConfigReader.SecChannels.FirstOrDefault(channel => string.CompareOrdinal(channel.Name, channelName) == 0);

            if (channelDef != null)
            {
                _channelId = channelDef.Id;
            }
        }
        else
        {
            channelDef = _channelsConfigReader.TryGetChannelConfig(_channelId).ChDef;
        }

        if (channelDef == null)
        {
            ResponseWithError("Channel is not found");
            return;
        }

        if (channelDef.IsDisabled)
        {
            ResponseWithError("Channel is disabled. Check your configuration");
            return;
        }

        bool denyToAccess = false;
        // Archive requests need archive rights and live requests need real-time rights for the
        // resolved channel id.
        if (_isArch)
        {
            if (!_authorizator.IsGrantedArchiveForUser(_user, _channelId))
            {
                denyToAccess = true;
            }
        }
        else
        {
            if (!_authorizator.IsGrantedRtForUser(_user, _channelId))
            {
                denyToAccess = true;
            }
        }

        if (denyToAccess)
        {
            ResponseWithError("Access denied");
            return;
        }

        // Sound is streamed only when the request asks for it and the channel config enables it.
        if (isSoundOn && channelDef.IsSoundOn)
        {
            _isSoundOn = true;
        }

        // отсоединяемся перед закрытием http демона, голый сокет живет собственной жизнью
        _rawRequest.InputStream.Close();
        QueueReader.IsClientServerQueue = true;
        var waitHandle = QueueReader.GetWaitHandle();

        using (var threadSocket = ChannelDirectory.GetInstance().GetSocketWriterFactory().CreateWriter(HttpResponse.OutputStream,
            (int) _ClientVersion, FramesProvisionTimeLimitForSocket * maxPendingWaits))
        {
            var numberOfNotProvidedFrames = 0;
            // Incremented before attaching and decremented in finally, so ActiveClientCount
            // includes streams that fail midway.
            Interlocked.Increment(ref _clientsCount);
            try
            {
                AttachQueues();
                var iterationCount = 0;
                while (!IsAborted && !_disconnected)
                {
                    // A signalled wait resets both counters and dequeues one frame. A null frame
                    // or a sound frame the converter rejects is skipped without writing.
                    if (waitHandle.WaitOne(FramesProvisionTimeLimitForSocket) && !_disconnected)
                    {
                        iterationCount = 0;
                        numberOfNotProvidedFrames = 0;

                        var frameRef = QueueReader.Dequeue();
                        if (frameRef == null)
                        {
                            continue;
                        }

                        IReferencedBytes data;
                        if (frameRef.FrameWrapper.IsSoundFrame())
                        {
                            data = _soundConverter.GetSoundFragment(frameRef);
                            if (data == null)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            data = frameRef.FrameWrapper.UndecodedRefData;
                        }

                        // Any frame that is not video gets the sound header.
                        var msgFrame = frameRef.FrameWrapper.IsVideoFrame()
                            ? GetHeader(data, frameRef.FrameWrapper.TimeStamp)
                            : GetSoundHeader(data, frameRef.FrameWrapper.TimeStamp);

                        // Header and payload go into one array so each part is a single Write. A
                        // 70-byte header and a 20000-byte JPEG give 20070 bytes.
                        var socketFrame = new byte[msgFrame.Length + data.Length];
                        Buffer.BlockCopy(msgFrame, 0, socketFrame, 0, msgFrame.Length);
                        Buffer.BlockCopy(data.Buffer, data.Offset, socketFrame, msgFrame.Length, data.Length);

                        if (!threadSocket.Write(socketFrame, 0, socketFrame.Length, false))
                        {
                            // A failed write ends the loop.
                            _disconnected = true;
                        }
                    }
                    else
                    {
                        // A timeout while the queue still holds data counts as a frame not
                        // provided. 25 in a row, about 25 seconds, disconnects the client.
                        if (QueueReader.HasData)
                        {
                            numberOfNotProvidedFrames++;
                        }

                        iterationCount++;
                    }

                    if (numberOfNotProvidedFrames >= maxPendingWaits)
                    {
                        _disconnected = true;
                    }

                    // 50 timeouts in a row without any frame, about 50 seconds, also end the
                    // stream.
                    if (iterationCount >= maxTimeouts)
                    {
                        _disconnected = true;
                    }
                }
            }
            catch (HttpListenerException)
            {
                // These two exceptions are logged at debug level and end the stream. Others
                // propagate after finally runs.
                ErrorReporter.Debug(this, "BeginWrite HttpListenerException.");
            }
            catch (NullReferenceException)
            {
                ErrorReporter.Debug(this, "BeginWrite NullReferenceException.");
            }
            finally
            {
                Interlocked.Decrement(ref _clientsCount);
                // Disposed before DetachQueues clears the reference.
                QueueReader.Dispose();
                DetachQueues();
            }
        }
    }
}
