/*
 * Serves a cross-domain policy file, relays one channel's stream from an HTTP endpoint into a
 * queue of frame items, and applies a server update from an uploaded file. CrossDomainRawProcessor
 * answers the crossdomain.xml request with a file from disk or a built-in policy.
 * RawHttpDataWorker builds a query URL from the channel parameters and credentials. On its own
 * thread it then issues GET requests, reads each multipart reply part by part and enqueues the
 * parts as ResultItem objects, which consumers read through Results; Start begins this loop and
 * Stop ends it. ServerUpdateProcessor checks the requested file name, runs the update and restarts
 * the application.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.ClientServer.RawProcessors.Queues;
using Gardalor.Util;
using CommonTools.DataQueue;

/// <summary>
/// Registered under the name crossdomain.xml with no authentication, so a client can fetch the
/// policy before it has logged in.
/// </summary>
[RawRequestProcessorRegInfo(
    NeedAuth = false,
    RequestName = "crossdomain.xml",
    RequestProcessorType = typeof (CrossDomainRawProcessor))]
public class CrossDomainRawProcessor : RequestProcessorBase
{
    /// <summary>
    /// Built-in fallback policy that lets any domain connect; it is used only when no
    /// crossdomain.xml file is on disk.
    /// </summary>
    private const string CrossDomainPolicy =
        "<?xml version=\"1.0\"?><!DOCTYPE cross-domain-policy SYSTEM \"http://www.macromedia.com/xml/dtds/cross-domain-policy.dtd\">" +
        "<cross-domain-policy><allow-access-from domain=\"*\" /></cross-domain-policy>";

    public CrossDomainRawProcessor() : base()
    {
    }

    /// <summary>
    /// Virtual so a subclass can replace the fallback text; a file on disk still takes precedence
    /// over whatever this returns.
    /// </summary>
    protected virtual string GetPolicyText()
    {
        return CrossDomainPolicy;
    }

    public override void Handle()
    {
        try
        {
            // The request body is never read, so the input stream is closed before the response is
            // written.
            HttpRequestContext.InputStream.Close();

            HttpResponse.ContentType = "application/xml";
            HttpResponse.ContentEncoding = Encoding.UTF8;

            // В случае, если crossdomain.xml присутствует в папке Web - берем его оттуда, иначе - отправляем содержимое в кавычках. 
            byte[] crossDomainData;
            // The file is looked up in the Web folder under the server path and read again on
            // every request, so edits take effect without a restart.
            string fileCrossDomain = Path.Combine(AppDirectories.GetServerPath(), "Web", "crossdomain.xml");
            if (File.Exists(fileCrossDomain))
            {
                string xmlData = File.ReadAllText(fileCrossDomain);
                crossDomainData = Encoding.UTF8.GetBytes(xmlData);
            }
            else
            {
                crossDomainData = Encoding.UTF8.GetBytes(GetPolicyText());
            }

            // The byte count, not the character count, is sent as the length, and it is set before
            // the body is written so the header goes out first.
            HttpResponse.ContentLength64 = crossDomainData.Length;
            HttpResponse.OutputStream.Write(crossDomainData, 0, crossDomainData.Length);
        }
        catch (Exception ex)
        {
            // Exceptions are logged and not rethrown, so a failure here leaves the response as far
            // as it got.
            LoggerFactory.LogException(ex, "Ошибка при обработке crossdomain.xml по http");
        }
        return;
    }
}

public class RawHttpDataWorker
{
    /// <summary>
    /// Supplies the login, password and user type appended to every URL that CreateUrl builds.
    /// </summary>
    private readonly AuthInfo _auth;
    /// <summary>
    /// Receives data items and the archive start and end markers; consumers see it only through
    /// Results as a queue reader.
    /// </summary>
    private readonly DataQueue<ResultItem> _queue = new RawHttpDataWorkerResultQueue(5, false, false);

    private readonly Guid _queryId;

    public Guid QueryId
    {
        get { return _queryId; }
    }

    private readonly Guid _channelId;

    public Guid ChannelId
    {
        get { return _channelId; }
    }

    private readonly bool _isArchive;

    public bool IsArchive
    {
        get { return _isArchive; }
    }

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

    private readonly string _rawH264;

    /// <summary>
    /// Volatile because Stop sets it from another thread while RunWorker polls it between frames
    /// and between reconnects.
    /// </summary>
    private volatile bool _stopped = false;
    /// <summary>
    /// Rebuilt by CreateUrl at the start of each connection attempt and also used as the cookie's
    /// URI.
    /// </summary>
    private string _externalUrl;
    private string _cookieValue;

    /// <summary>
    /// Copies the query parameters once; the worker never reads argParams again. Unset string
    /// parameters stay null and are skipped when the URL is built.
    /// </summary>
    public RawHttpDataWorker(AuthInfo auth, DataQueryChannelParams argParams, string cookieValue = null)
    {
        _auth = auth;
        _queryId = argParams.QueryId;
        _channelId = argParams.ChannelId;
        _isArchive = argParams.IsArchive;
        _isForward = argParams.isforward;
        _speed = argParams.speed;
        _startTime = argParams.starttime;
        _fps = argParams.fps;
        _resolutionX = argParams.resolutionx;
        _resolutionY = argParams.resolutiony;
        _fullScreen = argParams.fullscreen;
        // bool.TryParse ignores case, so "True" and "true" enable one-frame mode; null or any
        // other text leaves it off.
        if (!bool.TryParse(argParams.oneframeonly, out _oneFrameOnly))
        {
            _oneFrameOnly = false;
        }
        // Sound settings default to empty so that ToLowerInvariant and Length in CreateVideoUrl
        // never run on null.
        _sound = (argParams.sound ?? "");
        _soundFormat = (argParams.soundformat ?? "");

        if (!bool.TryParse(argParams.isinfochannel ?? "false", out _isInfoChannel))
        {
            _isInfoChannel = false;
        }

        _streamType = argParams.streamtype;

        _rawH264 = argParams.rawh264;
        _cookieValue = cookieValue;
    }

    public IQueueReader<ResultItem> Results
    {
        get { return _queue; }
    }

    /// <summary>
    /// The URL is the resolved host, then an events path or a video path, then the credentials. For
    /// example, an info channel gives
    /// host/events?channelid=G&amp;login=U&amp;usertype=T&amp;localrequest=true, with a password
    /// part added after login only when the password is not blank.
    /// </summary>
    private void CreateUrl()
    {
        StringBuilder url = new StringBuilder(GetHostName());
        if (_isInfoChannel)
        {
            CreateInfoChannelUrl(url);
        }
        else
        {
            CreateVideoUrl(url);
        }
        url.Append("&login=" + System.Web.HttpUtility.UrlEncode(_auth.UserName));
        string pwd = _auth.Password;
        if (!string.IsNullOrWhiteSpace(pwd))
        {
            url.Append("&password=" + System.Web.HttpUtility.UrlEncode(pwd));
        }
        // The user type is appended without URL encoding, unlike the login and password.
        url.Append("&usertype=" + _auth.UserType);
        url.Append("&localrequest=true");

        _externalUrl = url.ToString();
    }

    private void CreateInfoChannelUrl(StringBuilder url)
    {
        url.Append("/events?channelid=" + _channelId);
    }

    private void CreateVideoUrl(StringBuilder url)
    {
        // Only the exact lower-case text "true" selects the raw H.264 path with an optional stream
        // type; any other value uses the mobile path.
        if (!string.IsNullOrEmpty(_rawH264) && _rawH264 == "true")
        {
            url.Append("/video?channelid=" + _channelId);
            if (!String.IsNullOrWhiteSpace(_streamType))
            {
                url.Append("&streamtype=" + System.Web.HttpUtility.UrlEncode(_streamType));
            }
        }
        else
        {
            url.Append("/mobile?channelid=" + _channelId);
        }

        // Direction, speed and start time go into the URL only in archive mode. For example, an
        // archive request with speed 2 gives /mobile?channelid=G&mode=archive&speed=2.
        if (_isArchive)
        {
            url.Append("&mode=archive");
            if (!string.IsNullOrEmpty(_isForward))
                url.Append("&isforward=" + System.Web.HttpUtility.UrlEncode(_isForward));
            if (!string.IsNullOrEmpty(_speed))
                url.Append("&speed=" + System.Web.HttpUtility.UrlEncode(_speed));
            if (!string.IsNullOrEmpty(_startTime))
                url.Append("&starttime=" + System.Web.HttpUtility.UrlEncode(_startTime));
        }
        if (!string.IsNullOrEmpty(_fps))
            url.Append("&fps=" + System.Web.HttpUtility.UrlEncode(_fps));
        if (!string.IsNullOrEmpty(_resolutionX))
            url.Append("&resolutionx=" + System.Web.HttpUtility.UrlEncode(_resolutionX));
        if (!string.IsNullOrEmpty(_resolutionY))
            url.Append("&resolutiony=" + System.Web.HttpUtility.UrlEncode(_resolutionY));
        if (!string.IsNullOrEmpty(_fullScreen))
            url.Append("&fullscreen=" + System.Web.HttpUtility.UrlEncode(_fullScreen));
        // Appended only when set, and it renders as "True" because it is a bool.
        if (_oneFrameOnly)
            url.Append("&oneframeonly=" + _oneFrameOnly);
        // Sound is requested when the value is "on" in any case, and the format is added only in
        // that case and only when it is non-empty.
        if (_sound.ToLowerInvariant() == "on")
        {
            url.Append("&sound=on");
            if (_soundFormat.Length > 0)
            {
                url.Append("&soundformat=");
                url.Append(System.Web.HttpUtility.UrlEncode(_soundFormat));
            }
        }
    }

    /// <summary>
    /// In live mode the loop reconnects about one second after each reply ends or fails, until Stop
    /// is called. In archive mode it makes a single attempt, then enqueues an end marker with
    /// isStreamStart false and exits.
    /// </summary>
    private void RunWorker()
    {
        while (!_stopped)
        {
            try
            {
                CreateUrl();
                HttpWebRequest httpRq = (HttpWebRequest) WebRequest.Create(_externalUrl);
                httpRq.Method = "GET";
                // Both the connect timeout and the stream read timeout are 60 seconds, so a
                // stalled read ends with an exception, which the catches below swallow, and the
                // loop can go on.
                httpRq.Timeout = 60000; //msec
                httpRq.ReadWriteTimeout = 60000; //msec
                httpRq.KeepAlive = false;
                httpRq.SendChunked = false;
                if (!string.IsNullOrEmpty(_cookieValue))
                {
                    if (httpRq.CookieContainer == null)
                    {
                        httpRq.CookieContainer = new CookieContainer();
                    }
                    var cookie = new Cookie("RelayState", _cookieValue);
                    // The cookie is bound to the request URL so the container sends it with this
                    // request.
                    httpRq.CookieContainer.Add(new Uri(_externalUrl), cookie);
                }

                // With no proxy and Nagle's algorithm off, the request goes straight to the
                // resolved host and small writes are not held back.
                httpRq.Proxy = null;
                httpRq.ServicePoint.UseNagleAlgorithm = false;
                try
                {
                    try
                    {
                        Stream resStrm = httpRq.GetResponse().GetResponseStream();
                        try
                        {
                            var reader = new MultipartFrameReader(resStrm);
                            ReusableArray<byte> data;
                            // Stop is checked only between parts, so a read that is blocked in
                            // GetNextData finishes or times out before the loop sees the flag.
                            while (!_stopped && (data = ((IFrameReader) reader).GetNextData()) != null)
                            {
                                // Any part that is not HTML is queued as data. In live mode an
                                // HTML part is skipped and reading goes on.
                                if (reader.GetContentType() != "text/html")
                                {
                                    AddReadData(data, reader);
                                    // Returning here skips the archive end marker after the loop,
                                    // but the finally blocks still abort the request. In live mode
                                    // they also sleep one second before the method exits.
                                    if (_oneFrameOnly)
                                        return;
                                }
                                else if (reader.GetContentType() == "text/html" && _isArchive)
                                {
                                    // An HTML part in archive mode is queued as a marker with
                                    // isStreamStart true and no data, and the worker then stops
                                    // without the end marker.
                                    ResultItem eodi = new ResultItem
                                    {
                                        IsArchive = _isArchive,
                                        QueryId = _queryId,
                                        isStreamStart = true,
                                        Timestamp = DateTime.UtcNow
                                    };
                                    _queue.Enqueue(eodi);
                                    return;
                                }
                            }
                        }
                        catch (IOException)
                        {
                        }
                        catch (WebException)
                        {
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (ThreadInterruptedException)
                        {
                        }
                        catch (Exception ex)
                        {
                            LoggerFactory.LogException(ex, "dfgsddffgdfdfidfgkfgkdfdfl");
                        }
                    }
                    catch (IOException)
                    {
                    }
                    catch (WebException)
                    {
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                    catch (Exception ex)
                    {
                        LoggerFactory.LogException(ex, "sddffgdfdfidfgkfgkdfdfl");
                    }
                }
                finally
                {
                    // Aborting on every exit path, including the returns above, releases the
                    // connection before a reconnect or exit.
                    httpRq.Abort();
                }
            }
            catch (IOException)
            {
            }
            catch (WebException)
            {
            }
            catch (ThreadAbortException)
            {
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (Exception ex)
            {
                LoggerFactory.LogException(ex, "dfidfgkfgkdfdfl");
            }
            finally
            {
                // The pause between reconnects applies only in live mode and is skipped once Stop
                // has been called.
                if (!_stopped && !_isArchive)
                {
                    Thread.Sleep(1000);
                }
            }

            if (_isArchive)
            {
                ResultItem eodi = new ResultItem
                {
                    IsArchive = _isArchive,
                    QueryId = _queryId,
                    isStreamStart = false,
                    Timestamp = DateTime.UtcNow
                };
                _queue.Enqueue(eodi);
                return;
            }
        }
    }

    /// <summary>
    /// Each item records the part's content type and a timestamp taken from the part's headers, or
    /// the current time when they give none.
    /// </summary>
    private void AddReadData(ReusableArray<byte> data, MultipartFrameReader reader)
    {
        ResultItem tmp = new ResultItem
        {
            Data = data,
            IsArchive = _isArchive,
            QueryId = _queryId,
            contentType = reader.GetContentType(),
            Timestamp = GetOccurrenceTime(reader)
        };
        _queue.Enqueue(tmp);
    }

    /// <summary>
    /// X-Timestamp, when present, is read as DateTime binary form. Otherwise X-DateTime is parsed
    /// as day.month.year hour:minutes:seconds and treated as UTC. If X-Timestamp is present but
    /// fails to parse, X-DateTime is not tried and the current UTC time is used.
    /// </summary>
    private static DateTime GetOccurrenceTime(MultipartFrameReader reader)
    {
        DateTime occurTime = DateTime.UtcNow;
        bool foundTime = false;
        if (!string.IsNullOrEmpty(reader.GetXTimestamp()))
        {
            try
            {
                occurTime = DateTime.FromBinary(long.Parse(reader.GetXTimestamp()));
                foundTime = true;
            }
            catch (Exception ex)
            {
                LoggerFactory.LogException(ex, "sdfdidffdgmdfmdf");
            }
        }
        else if (!string.IsNullOrEmpty(reader.GetXDateTime()))
        {
            try
            {
                occurTime = DateTime.ParseExact(reader.GetXDateTime(), "dd.MM.yyyy H:mm:ss",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeUniversal |
                    System.Globalization.DateTimeStyles.AdjustToUniversal);
                foundTime = true;
            }
            catch (Exception ex)
            {
                LoggerFactory.LogException(ex, "idffdgmdfmdf");
            }
        }
        if (!foundTime)
        {
            occurTime = DateTime.UtcNow;
        }
        return occurTime;
    }

    private string GetHostName()
    {
        // The host for every request comes from resolving the loopback address string through the
        // gateway resolver.
        return GatewayResolverFactory.Create().Resolve(IPAddress.Loopback.ToString());
    }

    /// <summary>
    /// Each call starts a thread running RunWorker whose name carries the query, channel and
    /// archive values.
    /// </summary>
    public void Start()
    {
        // запускаем рабочий поток для обработки данных
        ThreadUtils.StartThread(RunWorker,
            string.Format("RawHttpDataWorker. queryId={0}, channelId={1}, isArchive={2}", _queryId, _channelId,
                _isArchive));
    }

    public void Stop()
    {
        this._stopped = true;
    }

    public class ResultItem
    {
        public ReusableArray<byte> Data;
        public DateTime Timestamp;
        public bool IsArchive;
        public Guid QueryId;
        /// <summary>
        /// Null for data items, true for the archive marker queued when an HTML part arrives, false
        /// for the end marker queued after an archive attempt.
        /// </summary>
        public bool? isStreamStart;

        public string contentType;

        public bool IsKeyFrame()
        {
            // The jpeg test here is case-sensitive, unlike the other checks; any content type
            // containing "I-frame" also counts as a key frame.
            return contentType != null && (contentType == ("image/jpeg") || contentType.Contains("I-frame"));
        }

        public bool IsAudio()
        {
            return contentType != null && contentType.ToLowerInvariant().Contains("audio");
        }

        public bool IsJpeg()
        {
            return contentType != null && contentType.ToLowerInvariant() == "image/jpeg";
        }

        public bool IsVideoOrJpeg()
        {
            return contentType != null && (contentType.ToLowerInvariant().Contains("video") || IsJpeg());
        }

        public bool IsMedia()
        {
            // Gives the same result as IsAudio() || IsVideoOrJpeg().
            return contentType != null && ((contentType.ToLowerInvariant().Contains("audio") || contentType.ToLowerInvariant().Contains("video") || contentType.ToLowerInvariant() == "image/jpeg"));
        }
    }
}

/// <summary>
/// Requires authentication; the authenticated user name is passed on to the updater in the update
/// target.
/// </summary>
[RawRequestProcessorRegInfo(
    NeedAuth = true,
    RequestName = "update_server",
    RequestProcessorType = typeof (ServerUpdateProcessor))]
class ServerUpdateProcessor : RequestProcessorBase
{
    private string _tempFilename;
    private readonly ServerUpdater _saver;

    public ServerUpdateProcessor() : base()
    {
        _saver = new ServerUpdater();
    }

    public override void Handle()
    {
        LoggerFactory.InitLogger("Upgrade", "[%date]%n%message%n%n");
        IMcLogger logger = LoggerFactory.GetLogger("Upgrade");
        // The file name is taken from the query string and must be a bare name, because it is
        // checked for path and escape characters before use.
        _tempFilename = HttpContextHolder.Request.QueryString["filename"];
        //Проверить что имя файла правильное
        if (string.IsNullOrEmpty(_tempFilename) ||
            _tempFilename.Contains(@"\") || _tempFilename.Contains("?") || _tempFilename.Contains("/") ||
            _tempFilename.Contains(",") || _tempFilename.Contains("%") || _tempFilename.Substring(0, 1) == ".")
        {
            // An empty name, a backslash, slash, question mark, comma or percent sign, or a
            // leading dot is rejected with status 400.
            logger.LogError("Недопустимые символы в имени загружаемого файла");
            HttpContextHolder.Response.StatusCode = 400;
            return;
        }
        UpdateTarget setting = new UpdateTarget
        {
            ServerIP = HttpContextHolder.Request.QueryString["serverIp"],
            ServerPort = Int32.Parse(HttpContextHolder.Request.QueryString["serverPort"]),
        };
        // The updater receives the current channel access user's name, not a name from the query
        // string.
        setting.GetAutorizeModel().UserName = ChannelAccessContext.UserName;
        try
        {
            _saver.Update(setting, _tempFilename);
            HttpContextHolder.Response.StatusCode = 200;
            // The restart follows the 200 status only after Update has returned without throwing.
            // A failed update is logged and answered with 500 instead.
            ApplicationLifetime.Restart(0);
        }
        catch (Exception ex)
        {
            logger.LogException(ex, "Не удалось обновить приложение.\r\n");
            HttpContextHolder.Response.StatusCode = 500;
        }
    }
}
