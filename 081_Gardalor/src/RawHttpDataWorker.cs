/*
 * Pulls media for one channel query from this server's own HTTP interface on the loopback address
 * and turns the response into MediaFrame items on a shared queue. Start runs DoWork on its own
 * thread. DoWork builds a URL from the constructor's channel parameters and credentials, opens a
 * GET request and reads chunks with MediaFrameReader until the stream ends, Stop is called or the
 * thread is canceled. Live queries reconnect after a one-second pause, while archive queries make
 * one attempt and then queue a marker frame with no payload. Consumers read frames through
 * FrameReader, and AverageFrameIntervalMs reports timing from the frames queued.
 */
using Gardalor;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.Util;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using CommonTools.DataQueue;

public class RawHttpDataWorker {
    private readonly Gardalor.AuthInfo _authInfo;
    private readonly System.Guid _queryId;
    private readonly System.Guid _channelId;
    private readonly bool _isArchive;
    private readonly string _isForward;
    private readonly string _speed;
    private readonly string _startTime;
    private readonly string _fps;
    private readonly string _resolutionX;
    private readonly string _resolutionY;
    private readonly string _fullScreen;
    private readonly bool _oneFrameOnly;
    private readonly string _sound;
    private readonly string _soundFormat;
    private readonly bool _isInfoChannel;
    private readonly string _streamType;
    private readonly bool _rawH264;
    /// <summary>
    /// Set by Stop from another thread; it is volatile so the worker loop sees the change at its
    /// next check.
    /// </summary>
    private volatile bool _stopped;
    /// <summary>
    /// Receives every frame and marker produced by DoWork; the same queue is exposed to consumers
    /// through FrameReader.
    /// </summary>
    private readonly DataQueue<Gardalor.ClientServer.RawProcessors.MediaFrame> _resultQueue;
    /// <summary>
    /// Rebuilt at the start of every connection attempt and also used as the URI the RelayState
    /// cookie is scoped to.
    /// </summary>
    private string _requestUrl;
    private string _relayState;

    public IQueueReader<Gardalor.ClientServer.RawProcessors.MediaFrame> FrameReader => _resultQueue;

    public Guid ChannelId => _channelId;

    public bool IsArchive => _isArchive;

    public Guid QueryId => _queryId;

    /// <summary>
    /// Returns 0 unless IsStatisticsActual(5000) holds; otherwise it returns the average kept over
    /// the timestamps that EnqueueFrame adds.
    /// </summary>
    public double AverageFrameIntervalMs {
        get {
            if (!_framesIntervalMsStatistics.IsStatisticsActual(5000)) {
                return 0;
            }
            return _framesIntervalMsStatistics.Avg;
        }
    }

    private readonly DateTimeFlowStatistics _framesIntervalMsStatistics = new DateTimeFlowStatistics(5000, 5);

    public RawHttpDataWorker(AuthInfo authInfo, DataQueryChannelParams channelParams, DataQueue<Gardalor.ClientServer.RawProcessors.MediaFrame> resultQueue, string relayState = null) {
        _authInfo = authInfo;
        _queryId = channelParams.QueryId;
        _channelId = channelParams.ChannelId;
        _isArchive = channelParams.IsArchive;
        _isForward = channelParams.isforward;
        _speed = channelParams.speed;
        _startTime = channelParams.starttime;
        _fps = channelParams.fps;
        _resolutionX = channelParams.resolutionx;
        _resolutionY = channelParams.resolutiony;
        _fullScreen = channelParams.fullscreen;
        // bool.TryParse accepts only true or false in any letter case; null or any other text
        // leaves the flag false, so values such as yes or 1 do not turn it on.
        if (!bool.TryParse(channelParams.oneframeonly, out _oneFrameOnly)) {
            _oneFrameOnly = false;
        }
        // Sound fields become empty when null, so AppendVideoParams can call ToLowerInvariant and
        // read Length without null checks.
        _sound = channelParams.sound ?? "";
        _soundFormat = channelParams.soundformat ?? "";
        if (!bool.TryParse(channelParams.isinfochannel ?? "false", out _isInfoChannel)) {
            _isInfoChannel = false;
        }
        _streamType = channelParams.streamtype;
        if (!bool.TryParse(channelParams.rawh264, out _rawH264)) {
            _rawH264 = false;
        }
        _resultQueue = resultQueue;
        _relayState = relayState;
    }

    /// <summary>
    /// The URL is the base URL, then either the events path or the video path with its options,
    /// then login, password when not blank, usertype and localrequest=true. For example, a live
    /// non-raw channel with fps 10 gives
    /// base/mobile?channelid=&lt;guid&gt;&amp;fps=10&amp;login=...&amp;usertype=...&amp;localrequest=true.
    /// </summary>
    private void BuildRequestUrl() {
        StringBuilder stringBuilder = new StringBuilder(GetBaseUrl());
        // An info channel gets only the events path and channel id; none of the video, archive or
        // sound options are added.
        if (_isInfoChannel) {
            AppendEventsPath(stringBuilder);
        }
        else {
            AppendVideoParams(stringBuilder);
        }
        stringBuilder.Append("&login=" + HttpUtility.UrlEncode(_authInfo.UserName));
        string password = _authInfo.Password;
        if (!string.IsNullOrWhiteSpace(password)) {
            stringBuilder.Append("&password=" + HttpUtility.UrlEncode(password));
        }
        stringBuilder.Append("&usertype=" + _authInfo.UserType);
        stringBuilder.Append("&localrequest=true");
        _requestUrl = stringBuilder.ToString();
    }

    private void AppendEventsPath(StringBuilder stringBuilder) {
        stringBuilder.Append("/events?channelid=" + _channelId);
    }

    /// <summary>
    /// rawH264 selects /video, the only path that carries streamtype; otherwise /mobile is used.
    /// Option values are appended as given; only login and password are URL-encoded.
    /// </summary>
    private void AppendVideoParams(StringBuilder stringBuilder) {
        if (_rawH264) {
            stringBuilder.Append("/video?channelid=" + _channelId);
            if (!string.IsNullOrWhiteSpace(_streamType)) {
                stringBuilder.Append("&streamtype=" + _streamType);
            }
        }
        else {
            stringBuilder.Append("/mobile?channelid=" + _channelId);
        }
        // isforward, speed and starttime are sent only in archive mode, and each only when not
        // empty.
        if (_isArchive) {
            stringBuilder.Append("&mode=archive");
            if (!string.IsNullOrEmpty(_isForward)) {
                stringBuilder.Append("&isforward=" + _isForward);
            }
            if (!string.IsNullOrEmpty(_speed)) {
                stringBuilder.Append("&speed=" + _speed);
            }
            if (!string.IsNullOrEmpty(_startTime)) {
                stringBuilder.Append("&starttime=" + _startTime);
            }
        }
        if (!string.IsNullOrEmpty(_fps)) {
            stringBuilder.Append("&fps=" + _fps);
        }
        if (!string.IsNullOrEmpty(_resolutionX)) {
            stringBuilder.Append("&resolutionx=" + _resolutionX);
        }
        if (!string.IsNullOrEmpty(_resolutionY)) {
            stringBuilder.Append("&resolutiony=" + _resolutionY);
        }
        if (!string.IsNullOrEmpty(_fullScreen)) {
            stringBuilder.Append("&fullscreen=" + _fullScreen);
        }
        if (_oneFrameOnly) {
            // bool.ToString yields True, so this appends &oneframeonly=True; nothing is appended
            // when the flag is false.
            stringBuilder.Append("&oneframeonly=" + _oneFrameOnly);
        }
        // Matches on in any letter case; soundformat is sent only together with sound=on, and only
        // when not empty.
        if (_sound.ToLowerInvariant() == "on") {
            stringBuilder.Append("&sound=on");
            if (_soundFormat.Length > 0) {
                stringBuilder.Append("&soundformat=");
                stringBuilder.Append(_soundFormat);
            }
        }
    }

    /// <summary>
    /// Each pass of the outer loop is one connection attempt. Live queries keep looping until
    /// canceled or stopped, while archive queries leave after their first attempt.
    /// </summary>
    private void DoWork(ThreadArgs threadArgs) {
        while (threadArgs.IsNotCanceled && !_stopped) {
            try {
                // The URL is rebuilt for every attempt, reading _authInfo each time.
                BuildRequestUrl();
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(_requestUrl);
                httpWebRequest.Method = "GET";
                // Timeout covers getting the response, and ReadWriteTimeout covers each read. A
                // stream that sends nothing for 60 seconds therefore ends the attempt, and a live
                // query then reconnects.
                httpWebRequest.Timeout = 60000;
                httpWebRequest.ReadWriteTimeout = 60000;
                httpWebRequest.SendChunked = false;
                if (!string.IsNullOrEmpty(_relayState)) {
                    // A new HttpWebRequest has no cookie container, so one is created before the
                    // RelayState cookie is added for the request URL.
                    if (httpWebRequest.CookieContainer == null) {
                        httpWebRequest.CookieContainer = new CookieContainer();
                    }
                    Cookie cookie = new Cookie("RelayState", _relayState);
                    httpWebRequest.CookieContainer.Add(new Uri(_requestUrl), cookie);
                }
                // No proxy is used, so the request goes directly to the loopback address.
                httpWebRequest.Proxy = null;
                httpWebRequest.ServicePoint.UseNagleAlgorithm = false;
                // The three nested try blocks guard reading the stream, getting the response and
                // setting up the request. Each one ignores I/O, web, thread-abort and
                // thread-interrupted exceptions, and logs any other exception with its own
                // message.
                try {
                    try {
                        Stream responseStream = ((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream();
                        try {
                            MediaFrameReader frameReader = new MediaFrameReader(responseStream);
                            ReusableArray<byte> chunk;
                            // Stop and cancellation are checked only between chunks; a read
                            // already waiting returns only when data arrives, the stream ends or
                            // the read timeout elapses.
                            while (threadArgs.IsNotCanceled && (!_stopped && (chunk = frameReader.ReadNextChunk()) != null)) {
                                // Any content type other than text/html is treated as frame data;
                                // a text/html chunk in live mode is skipped and reading continues.
                                if (frameReader.ContentType != "text/html") {
                                    EnqueueFrame(chunk, frameReader);
                                    // In one-frame mode the thread ends after the first frame. The
                                    // finally blocks still run, so the request is aborted and a
                                    // live query waits one second first. No archive end marker is
                                    // queued in this case.
                                    if (_oneFrameOnly) {
                                        return;
                                    }
                                    continue;
                                }
                                // For an archive, a text/html chunk ends the query with a
                                // payload-less marker whose IsSynchronized is true, unlike the
                                // marker with false queued below when the stream ends or fails.
                                if (frameReader.ContentType == "text/html" && IsArchive) {
                                    Gardalor.ClientServer.RawProcessors.MediaFrame entity2 = new Gardalor.ClientServer.RawProcessors.MediaFrame {
                                        IsKeyFrame = IsArchive,
                                        SourceId = QueryId,
                                        IsSynchronized = true,
                                        Timestamp = DateTime.UtcNow
                                    };
                                    _resultQueue.Enqueue(entity2);
                                    return;
                                }
                            }
                        }
                        catch (IOException) { }
                        catch (WebException) { }
                        catch (ThreadAbortException) { }
                        catch (ThreadInterruptedException) { }
                        catch (Exception ex) {
                            LoggerFactory.LogErrorWithMessage(ex, "dfgsddffgdfdfidfgkfgkdfdfl");
                        }
                    }
                    catch (IOException) { }
                    catch (WebException) { }
                    catch (ThreadAbortException) { }
                    catch (ThreadInterruptedException) { }
                    catch (Exception ex) {
                        LoggerFactory.LogErrorWithMessage(ex, "sddffgdfdfidfgkfgkdfdfl");
                    }
                }
                finally {
                    // Runs after every attempt, whether reading finished, returned or threw, so
                    // the connection is released before the next attempt or before the thread
                    // ends.
                    httpWebRequest.Abort();
                }
            }
            catch (IOException) { }
            catch (WebException) { }
            catch (ThreadAbortException) { }
            catch (ThreadInterruptedException) { }
            catch (Exception ex) {
                LoggerFactory.LogErrorWithMessage(ex, "dfidfgkfgkdfdfl");
            }
            finally {
                // Live queries pause one second before reconnecting; archive queries and stopped
                // workers skip the pause. This also runs when the loop body returns.
                if (!_stopped && !IsArchive) {
                    Thread.Sleep(1000);
                }
            }

            // An archive query never reconnects: once its attempt ends, including after Stop, it
            // queues a marker with IsSynchronized false and no payload, and the thread ends.
            if (IsArchive) {
                Gardalor.ClientServer.RawProcessors.MediaFrame entity3 = new Gardalor.ClientServer.RawProcessors.MediaFrame {
                    IsKeyFrame = IsArchive,
                    SourceId = QueryId,
                    IsSynchronized = false,
                    Timestamp = DateTime.UtcNow
                };
                _resultQueue.Enqueue(entity3);
                return;
            }
        }
    }

    /// <summary>
    /// Each frame carries the chunk and the reader's current content type and codec init data.
    /// IsKeyFrame is copied from IsArchive, not taken from the data. The frame timestamp is also
    /// added to the interval statistics.
    /// </summary>
    private void EnqueueFrame(ReusableArray<byte> data, MediaFrameReader rawReader) {
        Gardalor.ClientServer.RawProcessors.MediaFrame entity = new Gardalor.ClientServer.RawProcessors.MediaFrame {
            Payload = data,
            IsKeyFrame = IsArchive,
            SourceId = QueryId,
            ContentType = rawReader.ContentType,
            Timestamp = GetFrameTime(rawReader),
            CodecInitData = rawReader.CodecInitData
        };
        _resultQueue.Enqueue(entity);
        _framesIntervalMsStatistics.Add(entity.Timestamp);
    }

    /// <summary>
    /// Prefers BinaryTimestamp, parsed as a long for DateTime.FromBinary; otherwise it reads
    /// Timestamp as dd.MM.yyyy H:mm:ss in UTC. If the field present fails to parse, the error is
    /// logged and the current UTC time is used. A bad BinaryTimestamp does not fall back to
    /// Timestamp.
    /// </summary>
    private static DateTime GetFrameTime(MediaFrameReader rawReader) {
        DateTime time = DateTime.UtcNow;
        bool parsed = false;
        if (!string.IsNullOrEmpty(rawReader.BinaryTimestamp)) {
            try {
                time = DateTime.FromBinary(long.Parse(rawReader.BinaryTimestamp));
                parsed = true;
            }
            catch (Exception ex) {
                LoggerFactory.LogErrorWithMessage(ex, "sdfdidffdgmdfmdf");
            }
        }
        else if (!string.IsNullOrEmpty(rawReader.Timestamp)) {
            try {
                time = DateTime.ParseExact(rawReader.Timestamp, "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                parsed = true;
            }
            catch (Exception ex) {
                LoggerFactory.LogErrorWithMessage(ex, "idffdgmdfmdf");
            }
        }
        if (!parsed) {
            time = DateTime.UtcNow;
        }
        return time;
    }

    /// <summary>
    /// The base URL is built by ServerContext for the loopback address, so the worker always
    /// queries this same machine.
    /// </summary>
    private string GetBaseUrl() => ServerContext.GetInstance().BuildBaseUrl(IPAddress.Loopback.ToString());

    /// <summary>
    /// Runs DoWork through ThreadWrapper with the maximum stack size and a thread name showing the
    /// query, channel and archive flag.
    /// </summary>
    public void Start() {
        ThreadWrapper.Run(DoWork, string.Format("RawHttpDataWorker. queryId={0}, channelId={1}, isArchive={2}", QueryId, ChannelId, IsArchive), ThreadUtils.ThreadMaxStackSize);
    }

    /// <summary>
    /// Only sets the flag. DoWork notices it before the next chunk or attempt, and an archive query
    /// still queues its end marker as it leaves.
    /// </summary>
    public void Stop() {
        _stopped = true;
    }
}
