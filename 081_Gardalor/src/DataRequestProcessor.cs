/*
 * Streams per-session results over one long-lived HTTP response and lets later requests change
 * which query channels feed that session. A request without "update" registers its session GUID in
 * the static _sessions table, then loops until a write fails: it takes results from the session's
 * RawHttpDataWorker channels in round-robin order, frames each with part headers, and sends a test
 * frame after 2500 ms of silence. A request with "update" reads XML query parameters and starts or
 * stops workers in the same table, so it must arrive after the streaming request has registered
 * the session. Every access to the table holds a lock on it, and the streaming request's finally
 * block stops and removes its session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(
    RequestName = "data",
    RequestProcessorType = typeof(DataRequestProcessor),
    NeedAuth = true
)]
internal class DataRequestProcessor : RequestProcessorBase
{
    /// <summary>
    ///     Return true if successful
    /// </summary>
    private bool WriteInChunks(ArchiveWriter stream, byte[] data)
    {
        // The cached chunk size is refreshed from a third of the writer's bandwidth only when
        // TimeHelper.CheckElapsedAndReset reports the 5000 tick interval has passed. Until then it
        // keeps its last value, starting at zero.
        if (TimeHelper.CheckElapsedAndReset(ref _lastChunkSizeUpdateTick, 5000))
            _chunkSize = (int)stream.GetBandwidth() / 3;

        const int DefaultResponseBufferSize = 4096;
        var chunkSize = _chunkSize;
        // A chunk size of 4096 or less, including the initial zero, sends the whole frame in one
        // write. For example, a bandwidth of 30000 gives 10000, so a 25000-byte frame goes out as
        // 10000, 10000 and 5000.
        if (chunkSize <= DefaultResponseBufferSize)
            chunkSize = data.Length;

        var left = 0;
        while (left < data.Length)
        {
            var avaiLength = data.Length - left;
            var toSend = avaiLength < chunkSize ? avaiLength : chunkSize;

            // A failed write aborts the frame at once, and the caller treats false as a dead
            // connection.
            if (!stream.Write(data, left, toSend, true))
                return false;

            left += toSend;
        }

        return true;
    }

    private int _chunkSize;
    private readonly ServerSettings _serverSettings;
    private readonly PlatformServicesProvider _platformServicesProvider;
    /// <summary>
    /// Set only by RunSession after it registers the session, so it stays empty for update requests
    /// and for rejected duplicates, and the cleanup in ProcessRequest then leaves other requests'
    /// sessions alone.
    /// </summary>
    private Guid _sessionId = Guid.Empty;

    public Guid SessionId
    {
        get => _sessionId;
        set => _sessionId = value;
    }

    private int _lastChunkSizeUpdateTick = Environment.TickCount;

    /// <summary>
    /// Active sessions
    /// </summary>
    private static readonly Dictionary<Guid, List<RawHttpDataWorker>> _sessions = new();

    public DataRequestProcessor(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache)
    {
        _platformServicesProvider = platformServicesProvider;
        _serverSettings = serverSettingsCache.GetCachedServerSettings();
    }

    protected override void SetNoCacheHeaders()
    {
        // Chunked transfer encoding exists only from HTTP/1.1, so older clients get the stream
        // without it.
        if (HttpRequestContext.ProtocolVersion >= new Version(1, 1))
            HttpResponse.SendChunked = true;
        HttpResponse.AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");
        HttpResponse.AddHeader("Pragma", "no-cache");
        HttpResponse.AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");
    }

    private byte[] BuildEndOfArchiveResponse()
    {
        var text = BuildHtmlText("End of archive");
        var textAsBytes = Encoding.UTF8.GetBytes(text);
        var responseHeaders = BuildPartHeaders("text/html", textAsBytes.Length, DateTime.UtcNow);
        var code = new byte[responseHeaders.Length + textAsBytes.Length];
        Buffer.BlockCopy(responseHeaders, 0, code, 0, responseHeaders.Length);
        Buffer.BlockCopy(textAsBytes, 0, code, responseHeaders.Length, textAsBytes.Length);
        return code;
    }

    private byte[] BuildArchiveReadErrorResponse()
    {
        var text = BuildHtmlText("Archive read error");
        var textAsBytes = Encoding.UTF8.GetBytes(text);
        var responseHeaders = BuildPartHeaders("text/html", textAsBytes.Length, DateTime.UtcNow);
        var code = new byte[responseHeaders.Length + textAsBytes.Length];
        Buffer.BlockCopy(responseHeaders, 0, code, 0, responseHeaders.Length);
        Buffer.BlockCopy(textAsBytes, 0, code, responseHeaders.Length, textAsBytes.Length);
        return code;
    }

    public override void ProcessRequest()
    {
        try
        {
            if (_serverSettings != null
                && _serverSettings.GatewaySettings.ForbidGateway)
            {
                new RequestProcessorBase(HttpContextHolder, "SymeZo is forbidden").ProcessRequest();
                return;
            }

            var sessionGuid = ParseSessionId();
            if (sessionGuid == Guid.Empty)
                return;

            var update = "";
            if (QueryParameters.ContainsKey("update"))
                update = QueryParameters["update"];

            if (string.IsNullOrEmpty(update))
                RunSession(sessionGuid);
            else
                UpdateSessionChannels(sessionGuid);
        }
        catch (Exception e)
        {
            LoggerFactory.LogException(e, "Error processing /data request");
        }
        finally
        {
            // Runs even after an exception or a dropped connection, stopping every worker of a
            // session this request owns so none keeps producing results for a closed stream.
            lock (_sessions)
            {
                if (SessionId != Guid.Empty
                    && _sessions.ContainsKey(SessionId))
                {
                    foreach (var channelQueue in _sessions[SessionId])
                        if (channelQueue != null)
                            channelQueue.Stop();

                    _sessions.Remove(SessionId);
                }
            }
        }
    }

    private Guid ParseSessionId()
    {
        string sessionGuidString = "";
        if (QueryParameters.ContainsKey("session"))
            sessionGuidString = QueryParameters["session"];

        if (string.IsNullOrEmpty(sessionGuidString))
        {
            SendBadRequest("parameter session not defined");
            return Guid.Empty;
        }

        // Rejects both unparsable text and the all-zero GUID, because Guid.Empty serves as the "no
        // session" marker in the code.
        if (!Guid.TryParse(sessionGuidString, out var sessionGuid) || sessionGuid == Guid.Empty)
        {
            SendBadRequest("parameter session incorrect");
            return Guid.Empty;
        }

        return sessionGuid;
    }

    private void RunSession(Guid sessionGuid)
    {
        lock (_sessions)
        {
            // A second streaming request for the same GUID is refused, so one response at most
            // owns each session.
            if (_sessions.ContainsKey(sessionGuid))
            {
                SendBadRequest("parameter session already exists on serever");
                return;
            }

            SessionId = sessionGuid;
            _sessions.Add(SessionId, new List<RawHttpDataWorker>());
        }

        // The streaming request carries no body, so the input side is closed before the
        // long-running output loop.
        HttpRequestContext.InputStream.Close();
        using (var stream = _platformServicesProvider.GetWriterFactory().CreateWriter(
                   HttpResponse.OutputStream,
                   3,
                   0
               ))
        {
            var testFrame = BuildTestFrame();
            if (!stream.Write(testFrame, 0, testFrame.Length, false))
                return;

            var tickCount = Environment.TickCount;
            var curChannelNumber = 0;
            // The loop ends only when a write fails and the method returns.
            while (true)
            {
                var anySent = false;
                var data = DequeueNextResult(ref curChannelNumber);
                if (data != null)
                {
                    if (!SendResult(data, stream))
                        return;

                    anySent = true;
                    tickCount = Environment.TickCount;
                }

                // The timer restarts after every sent result, so test frames go out only after
                // 2500 ms without data.
                if (TimeHelper.IsElapsed(tickCount, 2500))
                {
                    if (!stream.Write(testFrame, 0, testFrame.Length, false))
                        return;

                    anySent = true;
                    tickCount = Environment.TickCount;
                }

                // The short sleep keeps an idle session from spinning the CPU while it waits for
                // results.
                if (!anySent)
                    Thread.Sleep(10);
            }
        }
    }

    private bool SendResult(RawHttpDataWorker.ResultItem resultData,
        ArchiveWriter targetStream)
    {
        var frame = BuildFrame(resultData);
        // A null frame, such as an empty data result, is skipped without being treated as a
        // failure.
        if (frame == null)
            return true;

        if (!WriteInChunks(targetStream, frame))
            return false;

        return true;
    }

    private byte[] BuildFrame(RawHttpDataWorker.ResultItem queueStatisticsData)
    {
        byte[] data = null;

        // isStreamStart is three-valued: null is a normal data item, true ends that query's
        // archive, and false reports an archive read error.
        if (queueStatisticsData.isStreamStart == null)
        {
            if (queueStatisticsData.Data.Length > 0)
            {
                var headers = BuildDataPartHeaders(
                    queueStatisticsData.contentType,
                    queueStatisticsData.IsArchive ? "archive" : "realtime",
                    queueStatisticsData.Data.Length,
                    queueStatisticsData.Timestamp,
                    queueStatisticsData.QueryId
                );
                data = new byte[headers.Length + queueStatisticsData.Data.Length];
                Buffer.BlockCopy(headers, 0, data, 0, headers.Length);
                Buffer.BlockCopy(queueStatisticsData.Data.Data,
                    queueStatisticsData.Data.Offset, data, headers.Length,
                    queueStatisticsData.Data.Length);
            }
        }
        else if (queueStatisticsData.isStreamStart == true)
        {
            data = BuildEndOfArchiveResponse();
            lock (_sessions)
            {
                if (SessionId != Guid.Empty
                    && _sessions.ContainsKey(SessionId))
                {
                    var foundChannel =
                        _sessions[SessionId].Find(f =>
                            f.QueryId ==
                            queueStatisticsData.QueryId);
                    // The worker is stopped but stays in the session list until the session ends
                    // or an update leaves out its QueryId.
                    if (foundChannel != null)
                        foundChannel.Stop();
                }
            }
        }
        else
        {
            data = BuildArchiveReadErrorResponse();
            lock (_sessions)
            {
                if (SessionId != Guid.Empty
                    && _sessions.ContainsKey(SessionId))
                {
                    var foundChannel =
                        _sessions[SessionId].Find(f =>
                            f.QueryId ==
                            queueStatisticsData.QueryId);
                    if (foundChannel != null)
                        foundChannel.Stop();
                }
            }
        }

        return data;
    }

    private RawHttpDataWorker.ResultItem DequeueNextResult(ref int curChannelNumber)
    {
        RawHttpDataWorker.ResultItem result;
        lock (_sessions)
        {
            var sessionChannels = _sessions[SessionId];

            if (sessionChannels == null || sessionChannels.Count <= 0)
                return null;

            // A cursor past the end, for example after an update removed channels, starts again at
            // the first channel.
            if (curChannelNumber > sessionChannels.Count)
                curChannelNumber = 0;

            var initialChannelNumber = curChannelNumber;
            result = DequeueFromRange(sessionChannels, ref curChannelNumber, sessionChannels.Count);
            if (result != null)
                return result;

            curChannelNumber = 0;
            // Second pass covers the channels before the starting cursor. With 3 channels and a
            // cursor of 1, channels 1 and 2 are checked first, then channel 0.
            result = DequeueFromRange(sessionChannels, ref curChannelNumber, initialChannelNumber);
        }

        return result;
    }

    private static RawHttpDataWorker.ResultItem DequeueFromRange(List<RawHttpDataWorker> sessionChannels,
        ref int curChannelNumber, int upTo)
    {
        while (curChannelNumber < upTo)
        {
            // The cursor moves past the channel it reads from, so the next call starts at the
            // following channel and no single busy channel gets every turn.
            var currentSessionChannel = sessionChannels[curChannelNumber++];
            if (currentSessionChannel.Results.HasData)
                return currentSessionChannel.Results.Dequeue();
        }

        return null;
    }

    private void UpdateSessionChannels(Guid sessionGuid)
    {
        using (var streamReader = new StreamReader(HttpRequestContext.InputStream, Encoding.UTF8))
        using (var xmlReader = XmlReader.Create(streamReader,
                   new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
        {
            var queryParamsDeserializator = new XmlSerializer(typeof(DataQueryParams));
            var queryParams = (DataQueryParams)queryParamsDeserializator.Deserialize(xmlReader);
            if (queryParams == null || queryParams.QueryCameras == null)
                return;

            lock (_sessions)
            {
                // Updates for a session with no running stream are ignored.
                if (!_sessions.ContainsKey(sessionGuid))
                    return;

                var sessionChannels = _sessions[sessionGuid];
                foreach (var cameraParams in queryParams.QueryCameras)
                {
                    // Create a new channel for this camera if doesn't exist
                    var foundChannel = sessionChannels.Find(f => f.QueryId == cameraParams.QueryId);
                    if (foundChannel == null)
                    {
                        // New workers receive the caller's auth cookie value, or null when the
                        // request has none.
                        var cookie = GetAuthCookie();
                        var cookieStr = cookie != null ? cookie.Value : null;
                        var newChannel = new RawHttpDataWorker(ChannelAccessContext, cameraParams,
                            cookieStr);
                        newChannel.Start();
                        sessionChannels.Add(newChannel);
                    }
                }

                // Remove channels that are currently active but not in the search parameters
                var channelsToRemove = new List<RawHttpDataWorker>();
                // Channels are gathered first and removed afterwards because the list cannot be
                // changed while it is being enumerated.
                foreach (var f in sessionChannels)
                    if (queryParams.QueryCameras.Find(cameraParams => cameraParams.QueryId == f.QueryId) ==
                        null)
                        channelsToRemove.Add(f);

                foreach (var f in channelsToRemove)
                {
                    f.Stop();
                    _sessions[sessionGuid].Remove(f);
                }
            }
        }
    }
}
