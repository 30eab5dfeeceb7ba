/*
 * Serves HLS traffic over HTTP, choosing what to do from the requested file name. A name
 * containing ".m3u8" is a playlist request, ".ts" a transport segment request and ".info" an info
 * request; any other name is an auth request. An auth request reads the login, session, archive
 * and access parameters, creates a worker in HlsWorkersCache under a new session id, waits for the
 * worker's first portion and returns the playlist name. Later playlist and segment requests
 * recover the session id from the name, fetch the same worker from the cache and write its bytes
 * with the content type from _requestDescriptions. Exceptions are caught and logged in
 * ProcessRequest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Logging;
using Gardalor.ServerSideTransform.Storage;
using SymeZo.Hls;
using IRequestValidator = Gardalor.ClientServer.RequestValidator;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;

namespace SymeZo.RequestProcessors
{
    [RawRequestProcessorRegInfo(RequestName = "hls", RequestProcessorType = typeof(HlsRequestProcessor))]
    internal class HlsRequestProcessor : CommonVideoChannelRequestProcessor
    {
        /// <summary>
        /// Per-instance id that appears only in log prefixes and in the exception log, so all lines
        /// for one HTTP request can be correlated.
        /// </summary>
        private readonly Guid _requestId = Guid.NewGuid();
        private readonly HlsArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
        private readonly HlsLogger _hlsLogger = new HlsLogger();
        private readonly GatewayRtChannelProvider _gatewayRtChannelProvider;
        /// <summary>
        /// Set only for segment requests; its first 32 characters must hold the session id.
        /// </summary>
        private string _transportStreamName;
        private RequestTypes _requestTypes;
        private Gardalor.StreamTypes _streamType;
        private bool _isAjax;
        /// <summary>
        /// Starts as Guid.Empty and is changed once by SetHlsSesionId; GetPlayListName rejects it
        /// while still empty.
        /// </summary>
        private Guid _hlsSessionId = Guid.Empty;
        private Guid? _computerid;

        /// <summary>
        /// Response metadata for one request type: the file extension used for matching and naming,
        /// plus the HTTP content type and encoding.
        /// </summary>
        private class RequestDescription
        {
            public string Extension;
            public string ContentType;
            public Encoding ContentEncoding;
        }

        private enum RequestTypes
        {
            PlayList,
            TransportStream,
            Auth,
            Info
        }

        /// <summary>
        /// Keyed by RequestTypes. The extensions also drive parsing in ParseInputParameters and
        /// naming in GetPlayListName, so changing one changes which URLs are accepted. The empty
        /// Auth extension is never tested, because Auth is the fallback branch.
        /// </summary>
        private readonly Dictionary<RequestTypes, RequestDescription> _requestDescriptions = new Dictionary<RequestTypes, RequestDescription>
        {
            {
                RequestTypes.Auth, new RequestDescription
                {
                    ContentType = "text/html",
                    Extension = "",
                    ContentEncoding = new UTF8Encoding(false)
                }
            },
            {
                RequestTypes.PlayList, new RequestDescription
                {
                    ContentType = "application/vnd.apple.mpegurl",
                    Extension = ".m3u8",
                    ContentEncoding = new UTF8Encoding(false)
                }
            },
            {
                RequestTypes.TransportStream, new RequestDescription
                {
                    ContentType = "video/MP2T",
                    Extension = ".ts",
                    ContentEncoding = new UTF8Encoding(false)
                }
            },
            {
                RequestTypes.Info, new RequestDescription
                {
                    ContentType = "text/html",
                    Extension = ".info",
                    ContentEncoding = new UTF8Encoding(false)
                }
            }
        };

        public HlsRequestProcessor(IRequestValidator requestValidator, IAuthorizator authorizator,
            HlsArchiveFramesReceiverFabric archiveFramesReceiverFabric,
            IChannelsConfigReader channelsConfigReader,
            GatewayRtChannelProvider gatewayRtChannelProvider)
            : base(requestValidator, authorizator, channelsConfigReader)
        {
            _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
            _gatewayRtChannelProvider = gatewayRtChannelProvider;
        }

        /// <summary>
        /// ParseInputParameters must run first, because it sets _requestTypes and _hlsSessionId,
        /// which the Response methods check and use. Any exception, including HlsException from
        /// malformed names, is logged with the request id and swallowed, so this method writes no
        /// error body.
        /// </summary>
        public override void ProcessRequest()
        {
            try
            {
                // LogPrefix stores a string snapshot, so here it still shows the default request
                // type and an empty session id. SetHlsSesionId refreshes it once the id is known.
                _hlsLogger.LogPrefix = RequestProcessorPrefix;

                if (!ParseInputParameters())
                {
                    LogError("Process input parametrs fail");
                    return;
                }
                
                // The request body is not used by any of the HLS responses, so it is closed before
                // the response is built.
                _httpListenerContext.InputStream.Close();
                switch (_requestTypes)
                {
                    case RequestTypes.Auth:
                        ResponseAuth();
                        break;
                    case RequestTypes.PlayList:
                        ResponsePlaylist();
                        break;
                    case RequestTypes.TransportStream:
                        ResponseTransportStream();
                        break;
                    default:
                        throw new HlsException("Request not implemented");
                }
            }
            catch (Exception ex)
            {
                HlsLogger.LogException(ex, "Process request " + "RequestId " + _requestId.ToString("N").ToLowerInvariant());
            }
        }         

        /// <summary>
        /// Handles the first call of a client: it creates the session and worker and returns the
        /// playlist name the client must request next.
        /// </summary>
        private void ResponseAuth()
        {
            CheckRequestType(RequestTypes.Auth);
            // The auth branch of parsing never sets a session id, so on a fresh instance this new
            // guid is the one that takes effect.
            SetHlsSesionId(Guid.NewGuid());
            _hlsLogger.LogInfo("Create new sesion id and gnerate play list name. Compute ID = {0}", _computerid);
            var playListName = GetPlayListName(_hlsSessionId);
            var hlsWorkerParameters = new HlsWorkerParameters(
                playListName,
                GetUserHost(),
                CurrentUser,
                _streamType,
                _isArchiveMode,
                _isForward,
                _archiveSpeed,
                _archiveStartTime,
                false);
            _hlsLogger.LogInfo("Create new worker with params {0}", hlsWorkerParameters.GetDebugStr());

            // The worker is created and then read back from the cache under the same session id,
            // which is the key later playlist and segment requests use.
            HlsWorkersCache.CrateHlsWorker(_archiveFramesReceiverFabric, _gatewayRtChannelProvider,
                hlsWorkerParameters, _hlsSessionId);

            var worker = HlsWorkersCache.GetHlsWorker(_hlsSessionId);

            //ждем когда появятся сегменты в воркере
            var start = DateTime.UtcNow;
            // Blocks for up to 60000 ms (60 s) until the worker has segments, so the playlist the
            // client fetches next is not empty. The elapsed time is logged.
            worker.WaitFirstPortion(60000);
            _hlsLogger.DebugLogInfo(
                "Wait portion: {0} ms", (int)(DateTime.UtcNow - start).TotalMilliseconds);

            // The body is only the playlist name, for example 32 lowercase hex digits followed by
            // ".m3u8". ToArray still works after disposing the writer has closed the MemoryStream.
            using (var stream = new MemoryStream())
            {
                using (var writer = new StreamWriter(stream, Encoding.UTF8) {AutoFlush = true})
                {
                    writer.Write(playListName);
                }
                WriteResponse(_requestTypes, stream.ToArray());
            }
        }         

        /// <summary>
        /// Returns the current playlist bytes of the session's worker, with an expiry derived from
        /// the lifetime the worker reports.
        /// </summary>
        private void ResponsePlaylist()
        {
            CheckRequestType(RequestTypes.PlayList);            

            var worker = HlsWorkersCache.GetHlsWorker(_hlsSessionId);

            _hlsLogger.DebugLogInfo("Get play list");
            var playListName = GetPlayListName(_hlsSessionId);
            var bytes = worker.GetHlsDataWithLifeTime(HlsWorker.HlsTypes.PlayList, playListName);
            // The expiry is computed before the null check. When the worker has no data, nothing
            // is written and the response goes out with no body.
            var expireTime = DateTime.UtcNow.AddSeconds(bytes.LifeTimeSeconds);
            if (bytes.Bytes == null)
                return;
            _hlsLogger.DebugLogInfo(
                "Play list, expires{0}, name {1} bytes count {2}", expireTime, playListName, bytes.Bytes.Length);

            // The playlist text is decoded and logged only when deep logging is on.
            if (HlsLogger.NeedDeepLog)
            {
                var playListString = new UTF8Encoding(false).GetString(bytes.Bytes);
                _hlsLogger.DebugLogInfo(playListString);
            }
            WriteResponse(_requestTypes, bytes.Bytes, expireTime);
            // Ticks are stamped on the returned data only after the bytes have been written to the
            // client.
            bytes.SetStartTicks(Environment.TickCount);
        }

        /// <summary>
        /// Same flow as ResponsePlaylist, but the segment is looked up by the full transport stream
        /// name instead of the playlist name.
        /// </summary>
        private void ResponseTransportStream()
        {
            CheckRequestType(RequestTypes.TransportStream);
            var worker = HlsWorkersCache.GetHlsWorker(_hlsSessionId);

            _hlsLogger.DebugLogInfo("Get transport segment");
            var bytes = worker.GetHlsDataWithLifeTime(HlsWorker.HlsTypes.TransportStream, _transportStreamName);
            var expireTime = DateTime.UtcNow.AddSeconds(bytes.LifeTimeSeconds);
            if (bytes.Bytes == null)
                return;

            _hlsLogger.DebugLogInfo(
                "Transport Stream segment, expires{0}, name {1} bytes count {2}", expireTime, _transportStreamName, bytes.Bytes.Length);

            WriteResponse(_requestTypes, bytes.Bytes, expireTime);
            bytes.SetStartTicks(Environment.TickCount);
        }

        /// <summary>
        /// Only the first non-empty id is kept, and later calls leave it unchanged. The log prefix
        /// is refreshed so later log lines carry the session id.
        /// </summary>
        private void SetHlsSesionId(Guid newHlsSesionId)
        {
            if (_hlsSessionId == Guid.Empty)
            {
                _hlsSessionId = newHlsSesionId;
            }
            _hlsLogger.LogPrefix = RequestProcessorPrefix;
        }

        /// <summary>
        /// Builds the name from the session guid in "N" format (32 lowercase hex digits) plus
        /// ".m3u8". This is the same shape that the playlist branch of ParseInputParameters checks
        /// for.
        /// </summary>
        private string GetPlayListName(Guid hlsSesionId)
        {
            if (hlsSesionId == Guid.Empty)
            {
                throw new HlsException("Generate play list error - invalid hls session id, empty");
            }
            return hlsSesionId.ToString("N").ToLowerInvariant() + _requestDescriptions[RequestTypes.PlayList].Extension;
        }

        /// <summary>
        /// Guards each Response method against being called for a different request type than the
        /// one parsed.
        /// </summary>
        private void CheckRequestType(RequestTypes requestTypes)
        {
            if (requestTypes != _requestTypes)
            {
                throw new HlsException($"Invalid request type: {_requestTypes} != {requestTypes}");
            }
        }

        /// <summary>
        /// Returns false only when an auth step fails. Malformed playlist, segment or info names
        /// throw HlsException, which ProcessRequest logs.
        /// </summary>
        private bool ParseInputParameters()
        {
            // The URL is lowercased before matching, and the file name is everything after the
            // last '/'. For example, "/hls/abc.ts&x=1" gives "abc.ts&x=1".
            var rawUrl = _httpListenerContext.RawUrl.ToLowerInvariant();
            var fileName = rawUrl.Substring(rawUrl.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase) + 1);

            _isAjax = _requestParameters.ContainsKey("is_ajax") && _requestParameters["is_ajax"] == "true";

            // Contains is used rather than EndsWith, so the order of the checks decides the type;
            // ".m3u8" is tested before ".ts" and ".info".
            if (fileName.Contains(_requestDescriptions[RequestTypes.PlayList].Extension)) //get playlist
            {
                _requestTypes = RequestTypes.PlayList;

                var playListName = fileName;
                // Anything from the last '&' onward is cut off. A name that starts with '&' is
                // rejected, because nothing would remain.
                if (playListName.Contains("&"))
                {
                    var inx = playListName.LastIndexOf("&", StringComparison.InvariantCultureIgnoreCase);
                    if (inx <= 0)
                    {
                        throw new HlsException("invalid input parametr m3u8 0");
                    }
                    playListName = playListName.Substring(0, inx);
                }

                // The name must be exactly 37 characters long: 32 hex digits plus ".m3u8".
                if (playListName.Length != (Guid.NewGuid().ToString("N") + _requestDescriptions[RequestTypes.PlayList].Extension).Length)
                {
                    throw new HlsException("invalid input parametr m3u8 1");

                }

                var inx2 = playListName.LastIndexOf(".", StringComparison.InvariantCultureIgnoreCase);
                if (inx2 <= 0)
                {
                    throw new HlsException("invalid input parametr m3u8 2");

                }

                // The part before the last '.' must parse as a Guid, which becomes the session id
                // that selects the cached worker.
                if (!Guid.TryParse(playListName.Substring(0, inx2), out var hlsSessionId))
                {
                    throw new HlsException("invalid input parametr m3u8 3");
                }

                SetHlsSesionId(hlsSessionId);

            }
            else if (fileName.Contains(_requestDescriptions[RequestTypes.TransportStream].Extension)) //get ts
            {
                _requestTypes = RequestTypes.TransportStream;

                _transportStreamName = fileName;
                if (_transportStreamName.Contains("&"))
                {
                    var inx = _transportStreamName.LastIndexOf("&", StringComparison.InvariantCultureIgnoreCase);
                    // Unlike the playlist branch, a '&' at position 0 is tolerated and the name is
                    // kept whole.
                    if (inx > 0)
                    {
                        _transportStreamName = _transportStreamName.Substring(0, inx);
                    }
                }

                // Substring throws when the name is shorter than 32 characters; that exception,
                // like the HlsException, ends in ProcessRequest's catch.
                if (!Guid.TryParse(_transportStreamName.Substring(0, 32), out var hlsSessionId))
                {
                    throw new HlsException("invalid input parametr ts 0");
                }
                SetHlsSesionId(hlsSessionId);

            }
            else if (fileName.Contains(_requestDescriptions[RequestTypes.Info].Extension)) //get info
            {
                _requestTypes = RequestTypes.Info;

                var infoString = fileName;
                // Here a '&' is required: a name without one, or with one at position 0, throws.
                // The remaining name must also be 37 characters (32 + ".info").
                var inx = infoString.LastIndexOf("&", StringComparison.InvariantCultureIgnoreCase);
                if (inx <= 0)
                {
                    throw new HlsException("invalid input parametr inf 0");
                }
                var infoName = infoString.Substring(0, inx);

                if (infoName.Length != (Guid.NewGuid().ToString("N") + _requestDescriptions[RequestTypes.Info].Extension).Length)
                {
                    throw new HlsException("invalid input parametr inf 1");
                }

                var inx2 = infoName.LastIndexOf(".", StringComparison.InvariantCultureIgnoreCase);
                if (inx2 <= 0)
                {
                    throw new HlsException("invalid input parametr inf 2");
                }

                if (!Guid.TryParse(infoName.Substring(0, inx2), out var hlsSessionId))
                {
                    throw new HlsException("invalid input parametr inf 3");
                }
                SetHlsSesionId(hlsSessionId);
            }
            else //get Auth
            {
                // The steps run in order: login, session, archive mode, sound, archive parameters
                // (only in archive mode), then access check. The first one that fails ends parsing
                // with false.
                _requestTypes = RequestTypes.Auth;

                if (!ParseLogin())
                    return false;
                if (!ParseSessionId())
                    return false;

                ParseArchiveMode();
                ParseSound();

                if (_isArchiveMode)
                {
                    if (!ParseArchiveParams())
                        return false;
                }
                if (!CheckAccess())
                    return false;

                // A case-insensitive "alternative" selects the secondary stream; otherwise
                // _streamType keeps its default value.
                if (_requestParameters.ContainsKey("streamtype") &&
                    String.Compare(_requestParameters["streamtype"], "alternative",
                        StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    _streamType = Gardalor.StreamTypes.Secondary;
                }


                ParseOptionalComputerId();
            }
            return true;
        }

        /// <summary>
        /// The computer id is optional: if it is missing or not a valid Guid, _computerid stays
        /// null, and it is only logged in ResponseAuth.
        /// </summary>
        private void ParseOptionalComputerId()
        {
            if (_requestParameters.TryGetValue("computerid", out var computerIdString) && Guid.TryParse(computerIdString, out var computerid))
            {
                _computerid = computerid;
            }
        }

        /// <summary>
        /// Writes the headers and then the whole body in one call; the content type and encoding
        /// come from _requestDescriptions for the given type.
        /// </summary>
        private void WriteResponse(RequestTypes requestTypes, byte[] bytes, DateTime? expiresUtc = null)
        {
            // The cross-origin header is added only when the query carried is_ajax=true.
            if (_isAjax)
                _httpListenerResponse.Headers["Access-Control-Allow-Origin"] = "*";
            _httpListenerResponse.AddHeader("Cache-Control", "no-cache");
            _httpListenerResponse.ContentType = _requestDescriptions[requestTypes].ContentType;
            _httpListenerResponse.ContentEncoding = _requestDescriptions[requestTypes].ContentEncoding;
            // The length is set from the byte count before the body is written.
            _httpListenerResponse.ContentLength64 = bytes.Length;
            _httpListenerResponse.OutputStream.Write(bytes, 0, bytes.Length);
            _hlsLogger.DebugLogInfo($"Sended byetes {bytes.Length}, HTTP Method:{_httpListenerContext.HttpMethod}");
        }

        /// <summary>
        /// Recomputed on every read, so it reflects the current request type and session id.
        /// </summary>
        private string RequestProcessorPrefix => $"RequestId {_requestId.ToString("N").ToLowerInvariant()}, RequestType{
                _requestTypes
            }, HlsSessionId {_hlsSessionId.ToString("N").ToLowerInvariant()}";
    }
}
