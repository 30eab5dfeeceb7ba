/*
 * Serves an authenticated "data" request that streams media frames to a client over one long-lived
 * HTTP response, keyed by a session GUID from the query string. A request without "update"
 * registers the session in a static table and stays in a loop: it takes frames from the session's
 * workers in turn, writes them with a header, and sends a heartbeat buffer after 2500 ms without
 * output. A request with "update" carries an XML list of camera queries in its body and brings the
 * session's worker list in line with it by starting new workers and stopping missing ones. Only
 * the registering connection sets `_currentSessionId`, so only that connection's `finally` stops
 * the workers and removes the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.ClientServer.RawProcessors.Queues;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(RequestName = "data", RequestProcessorType = typeof(DataRawRequestProcessor), NeedAuth = true)]
internal class DataRawRequestProcessor :
    RequestProcessorBase
{
    private readonly PlatformServicesProvider _platformServicesProvider;
    private readonly ServerSettings _serverSettings;

    public DataRawRequestProcessor(PlatformServicesProvider platformServicesProvider,
                                   IServerSettingsCache serverSettingsCache)
    {
        _platformServicesProvider = platformServicesProvider;
        _serverSettings = serverSettingsCache.GetCachedServerSettings();
    }

    /// <summary>
    /// Keep-alive is requested only for HTTP/1.1 or later. The three cache headers stop any cache
    /// from storing the streamed response.
    /// </summary>
    protected override void SetResponseHeaders()
    {
        if (HttpRequestContext.ProtocolVersion >= new System.Version(1,1))
        {
            GetResponse().SetKeepAlive(true);
        }
        GetResponse().AddHeader("Cache-Control", "no-cache,no-store,max-age=0,must-revalidate");//http/1.1
        GetResponse().AddHeader("Pragma", "no-cache"); //http/1.0
        GetResponse().AddHeader("Expires", "Sat, 26 Jul 1997 05:00:00 GMT");//http
    }

    /// <summary>
    /// Exposes the session this instance registered. Setting it changes which table entry the
    /// cleanup in `ProcessRequest` stops and removes.
    /// </summary>
    public Guid SessionId
    {
        get { return _currentSessionId; }
        set { _currentSessionId = value; }
    }

    /// <summary>
    /// Exceptions are logged and not rethrown. The `finally` block runs on every exit path,
    /// including a client disconnect that ends the registration loop.
    /// </summary>
    public override void ProcessRequest()
    {
        try
        {
            // A null settings cache result skips this check, so the request goes ahead.
            if (_serverSettings != null &&
                _serverSettings.GatewaySettings.ForbidGateway)
            {
                SendResponse(HttpStatusCode.Forbidden, "SymeZo is forbidden");
                return;
            }

            // `GetSession` has already sent a 400 response when it returns `Guid.Empty`, so only a
            // return is needed here.
            Guid session = GetSession();
            if (session == Guid.Empty)
            {
                return;
            }

            string update = "";
            if (QueryParameters.ContainsKey("update"))
            {
                update = QueryParameters["update"];
            }

            if (string.IsNullOrEmpty(update))
            {
                RegistrationProcessing(session);
            }
            else
            {
                UpdateProcessing(session);
            }

        }
        catch (Exception ex)
        {
            LoggerFactory.LogErrorWithMessage(ex, "Error processing /data request");
        }
        finally
        {
            // For an update request `_currentSessionId` is still empty, so this block does
            // nothing. For a registration it stops every worker and frees the session ID so it can
            // be registered again.
            lock (_dataInfo)
            {
                if (_currentSessionId != Guid.Empty && _dataInfo.ContainsKey(_currentSessionId))
                {
                    foreach (var info in _dataInfo[_currentSessionId])
                    {
                        if (info != null)
                        {
                            info.Stop();
                        }
                    }
                    _dataInfo.Remove(_currentSessionId);
                }
            }
        }
    }
    /// <summary>
    /// A missing, empty or unparseable value, or the empty GUID, each get a 400 response, and
    /// `Guid.Empty` is returned as the failure marker.
    /// </summary>
    Guid GetSession()
    {
        string session = "";
        if (QueryParameters.ContainsKey("session"))
        {
            session = QueryParameters["session"];
        }

        if (string.IsNullOrEmpty(session))
        {
            SendBadRequest("parameter session not defined");
            return Guid.Empty;
        }

        Guid id;
        if (!Guid.TryParse(session, out id) || id == Guid.Empty)
        {
            SendBadRequest("parameter session incorrect");
            return Guid.Empty;
        }
        return id;
    }
    /// <summary>
    /// Registration and the duplicate check run under one lock, so a second registration of the
    /// same session is rejected with a 400 response.
    /// </summary>
    void RegistrationProcessing(Guid session)
    {
        lock (_dataInfo)
        {
            if (_dataInfo.ContainsKey(session))
            {
                SendBadRequest("parameter session already exists on serever");
                return;
            }
            else
            {
                _currentSessionId = session;
                _dataInfo.Add(_currentSessionId, new List<RawHttpDataWorker>());
            }
        }

        // A registration carries no body. Closing the input here leaves the request with only the
        // outgoing stream.
        HttpRequestContext.InputStream.Close();

        using (var outgoingHttpInfo = _platformServicesProvider.GetWriterFactory().CreateWriter(GetResponse().GetOutputStream(), 3, 0))
        {
            var heartBeatBuffer = GetFloatingDataResponseBufferInBytes();

            // The heartbeat is written once before the loop. If that write fails, the method
            // returns and the `finally` in `ProcessRequest` cleans up.
            var dataSentSuccessfully = outgoingHttpInfo.Write(heartBeatBuffer, 0,
                                                              heartBeatBuffer.Length, false);

            if (!dataSentSuccessfully)
            {
                return;
            }

            var hearBeatTime = Environment.TickCount;

            var currentCam = 0;

            // The loop ends only when a write fails or an exception is thrown. Each pass sends at
            // most one frame, plus a heartbeat if 2500 ms have passed since the last output, and
            // sleeps 10 ms when nothing was written.
            while (true)
            {
                var dataSent = false;
                var archData = ExtractData(ref currentCam);

                if (archData != null)
                {
                    var dataSentOK = ProcessFinalData(archData, outgoingHttpInfo);
                    if (!dataSentOK)
                    {
                        return;
                    }

                    dataSent = true;
                    hearBeatTime = Environment.TickCount;
                }

                if (TimeoutHelper.IsTimeout(hearBeatTime, 2500d))
                {
                    var dataSentOK = outgoingHttpInfo.Write(heartBeatBuffer, 0,
                                                            heartBeatBuffer.Length, false);

                    if (!dataSentOK)
                    {
                        return;
                    }

                    dataSent = true;
                    hearBeatTime = Environment.TickCount;
                }

                if (!dataSent)
                {
                    Thread.Sleep(10);
                }
            }
        }
    }
    /// <summary>
    /// Returns true when a frame converts to no bytes, such as an empty payload, so the streaming
    /// loop skips it and goes on.
    /// </summary>
    bool ProcessFinalData(Gardalor.ClientServer.RawProcessors.MediaFrame archData, ResponseStreamWriter stream)
    {
        var custBuf = ConvertQueryResultToWire(archData);

        if (custBuf == null)
        {
            return true;
        }

        if (!SendFinalData(stream, custBuf))
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// The chunk size comes from a third of the writer's free space, recomputed when
    /// `TimeoutHelper.ShouldISendDummySound` reports the 5000 ms interval. For example, 30000 free
    /// bytes give 10000, and a 25000-byte buffer goes out as 10000, 10000 and 5000.
    /// </summary>
    bool SendFinalData(ResponseStreamWriter stream, byte[] custBuf)
    {
        if (TimeoutHelper.ShouldISendDummySound(ref _lastByteSendingTimeMsec, 5000d))
        {
            _maxBytesCountToSend = (int)(stream.GetBytesAvailableForWriteCount() / 3);
        }

        // At or below 4096, which includes the starting value 0, the whole buffer goes in one
        // write. That length then stays in the field for later calls until the next refresh.
        if (_maxBytesCountToSend <= 4096)
        {
            _maxBytesCountToSend = custBuf.Length;
        }

        var offset = 0;
        while (offset < custBuf.Length)
        {
            var toSend = custBuf.Length - offset;
            var endToSend = toSend < _maxBytesCountToSend ? toSend : _maxBytesCountToSend;
            var dataSent = stream.Write(custBuf, offset, endToSend, false);

            if (!dataSent)
            {
                return false;
            }

            offset += endToSend;
        }
        return true;
    }
    /// <summary>
    /// `IsSynchronized` selects the message. Null means a data frame, true means end of archive,
    /// and false means a read error.
    /// </summary>
    byte[] ConvertQueryResultToWire(Gardalor.ClientServer.RawProcessors.MediaFrame arch)
    {
        byte[] custBuf = null;
        if (!arch.IsSynchronized.HasValue)
        {
            if (arch.Payload.Length > 0)
            {
                // The label passed in the header is "archive" for key frames and "realtime"
                // otherwise.
                var archHeader = RequestProcessorBase.GetHeaderForDataExchangeHttpInfo(arch.ContentType, arch.IsKeyFrame ? "archive" : "realtime", arch.Payload.Length, arch.Timestamp, arch.SourceId);
                custBuf = new byte[archHeader.Length + arch.Payload.Length];
                Buffer.BlockCopy(archHeader, 0, custBuf, 0, archHeader.Length);
                Buffer.BlockCopy(arch.Payload.Data, arch.Payload.Offset, custBuf,
                                 archHeader.Length, arch.Payload.Length);
            }
        }
        else
        {
            if (arch.IsSynchronized.Value)
            {
                custBuf = GetArchiveEndResponseBufferInBytes();
                lock (_dataInfo)
                {
                    if (_currentSessionId != Guid.Empty && _dataInfo.ContainsKey(_currentSessionId))
                    {
                        // The worker whose `QueryId` matches the frame's `SourceId` is stopped but
                        // stays in the list. It is removed by a later update that omits it or by
                        // session cleanup.
                        var exInfoToRemove = _dataInfo[_currentSessionId].Find(info => info.QueryId == arch.SourceId);
                        if (exInfoToRemove != null)
                        {
                            exInfoToRemove.Stop();
                        }
                    }
                }
            }
            else
            {
                custBuf = GetArchiveErrorResponseBufferInBytes();
                lock (_dataInfo)
                {
                    if (_currentSessionId != Guid.Empty && _dataInfo.ContainsKey(_currentSessionId))
                    {
                        var exInfoToRemove = _dataInfo[_currentSessionId].Find(info => info.QueryId == arch.SourceId);
                        if (exInfoToRemove != null)
                        {
                            exInfoToRemove.Stop();
                        }
                    }
                }
            }
        }
        return custBuf;
    }

    /// <summary>
    /// Takes frames from workers in round-robin order. It scans from `currentCam` to the end of the
    /// list, then wraps to scan from 0 up to the starting index. For example, with 3 workers and
    /// `currentCam` = 2, it checks index 2, then 0 and 1. `currentCam` is left just past the worker
    /// that gave a frame, so the next call starts with the following worker.
    /// </summary>
    Gardalor.ClientServer.RawProcessors.MediaFrame ExtractData(ref int currentCam)
    {
        Gardalor.ClientServer.RawProcessors.MediaFrame data;
        lock (_dataInfo)
        {
            List<RawHttpDataWorker> queries = _dataInfo[_currentSessionId];
            if (queries == null || queries.Count <= 0)
            {
                return null;
            }

            if (currentCam > queries.Count)
            {
                currentCam = 0;
            }
            int toCurrent = currentCam;
            data = GetExtractorFromList(queries, ref currentCam, queries.Count);
            if (data != null)
            {
                return data;
            }
            currentCam = 0;
            data = GetExtractorFromList(queries, ref currentCam, toCurrent);
        }
        return data;
    }

    /// <summary>
    /// Advances `currentCam` past every worker it checks, including the one that returns a frame.
    /// It returns null if none of the workers in the range has data.
    /// </summary>
    static Gardalor.ClientServer.RawProcessors.MediaFrame GetExtractorFromList(List<RawHttpDataWorker> queries, ref int currentCam, int endCam)
    {
        while (currentCam < endCam)
        {
            var queryInfo = queries[currentCam];
            currentCam++;

            if (queryInfo.FrameReader.HasData)
            {
                return queryInfo.FrameReader.Dequeue();
            }
        }
        return null;
    }

    /// <summary>
    /// The body must be XML matching `DataQueryParams`. If it deserializes to null or has no camera
    /// list, nothing changes. An unknown session is ignored.
    /// </summary>
    void UpdateProcessing(Guid session)
    {
        using (StreamReader reader = new StreamReader(HttpRequestContext.InputStream, Encoding.UTF8))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DataQueryParams));
            DataQueryParams queryCams = (DataQueryParams)serializer.Deserialize(reader);
            if (queryCams == null || queryCams.QueryCameras == null)
            {
                return;
            }

            lock (_dataInfo)
            {
                if (!_dataInfo.ContainsKey(session))
                {
                    return;
                }

                var infoList = _dataInfo[session];
                foreach (var camInfo in queryCams.QueryCameras)
                {
                    // A `QueryId` already in the list is kept as it is, so repeated updates do not
                    // restart running workers.
                    var infoQuery = infoList.Find(info => info.QueryId == camInfo.QueryId);
                    if (infoQuery != null)
                    {
                        continue;
                    }

                    // The worker receives the `RelayState` cookie value, or null when the cookie
                    // is absent.
                    var cookie = HttpRequestContext.Cookies["RelayState"];
                    var workQueue = new AsyncRawHttpDataWorkerResultQueue(5, false, false);

                    var dataQueryInfo = new RawHttpDataWorker(ChannelAccessContext, camInfo, workQueue,
                                            cookie != null ? cookie.Value : null);
                    dataQueryInfo.Start();

                    infoList.Add(dataQueryInfo);
                }

                // Workers to remove are collected first because removing items from `infoList`
                // inside its own `foreach` would throw. After this pass the list holds only
                // queries named in the update.
                var delInfoQuery = new List<RawHttpDataWorker>();
                foreach (var infoItem in infoList)
                {
                    var dataItem = queryCams.QueryCameras.Find(data => data.QueryId == infoItem.QueryId);
                    if (dataItem == null)
                    {
                        delInfoQuery.Add(infoItem);
                    }
                }

                foreach (var delInfo in delInfoQuery)
                {
                    delInfo.Stop();
                    _dataInfo[session].Remove(delInfo);
                }
            }
        }
    }

    /// <summary>
    /// Static, so the registration connection and later update requests, which are handled by
    /// separate instances, share the same per-session worker lists. All access goes through `lock
    /// (_dataInfo)`.
    /// </summary>
    private static readonly Dictionary<Guid, List<RawHttpDataWorker>> _dataInfo = new Dictionary<Guid, List<RawHttpDataWorker>>();

    /// <summary>
    /// Holds the write chunk size between calls to `SendFinalData`, per instance.
    /// </summary>
    int _maxBytesCountToSend;
    Guid _currentSessionId = Guid.Empty;
    /// <summary>
    /// Builds a "text/html" data-exchange header with the current UTC time, followed by the UTF-8
    /// bytes of the localized text, in one buffer.
    /// </summary>
    byte[] GetArchiveEndResponseBufferInBytes()
    {
        var pageText = RequestProcessorBase.GetLocalizedString("End of archive");
        var pageTextBuffer = Encoding.UTF8.GetBytes(pageText);
        var header = RequestProcessorBase.GetHeaderDescriptionForDataExchange("text/html", pageTextBuffer.Length, DateTime.UtcNow);
        var totalBuffer = new byte[header.Length + pageTextBuffer.Length];
        Buffer.BlockCopy(header, 0, totalBuffer, 0, header.Length);
        Buffer.BlockCopy(pageTextBuffer, 0, totalBuffer, header.Length, pageTextBuffer.Length);
        return totalBuffer;
    }

    /// <summary>
    /// Same layout as the end-of-archive buffer, carrying the localized read-error text instead.
    /// </summary>
    byte[] GetArchiveErrorResponseBufferInBytes()
    {
        var pageText = RequestProcessorBase.GetLocalizedString("Archive read error");
        var pageTextBuffer = Encoding.UTF8.GetBytes(pageText);
        var header = RequestProcessorBase.GetHeaderDescriptionForDataExchange("text/html", pageTextBuffer.Length, DateTime.UtcNow);
        var totalBuffer = new byte[header.Length + pageTextBuffer.Length];
        Buffer.BlockCopy(header, 0, totalBuffer, 0, header.Length);
        Buffer.BlockCopy(pageTextBuffer, 0, totalBuffer, header.Length, pageTextBuffer.Length);
        return totalBuffer;
    }
    /// <summary>
    /// Starts at construction time, so the first chunk-size refresh in `SendFinalData` depends on
    /// time measured from instance creation.
    /// </summary>
    private int _lastByteSendingTimeMsec = Environment.TickCount;
}
