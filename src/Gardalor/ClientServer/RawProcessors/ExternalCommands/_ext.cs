/*
 * Sends replies to external HTTP commands and runs the archive export command.
 * HttpResponseProcessor.Create picks one of three subclasses from the query and the Accept header.
 * Each subclass supplies a content type and body formatting, while the base class maps legacy
 * status codes to HTTP statuses and passes the result to the callback given at construction.
 * ExportArchiveProcessor validates the channel and the time range, then limits work to five
 * running exports plus five waiting ones. It sends the exported MP4 stream in 2 MiB blocks, or
 * sends the exporter's result as text when no stream comes back.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.ServiceModel;

using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors.ExternalCommands;
using Gardalor.Archiving.ArchiveExport;
using SymeZo;

namespace Gardalor.ClientServer.RawProcessors.ExternalCommands
{
    //Response
    [Serializable]
    [GardalorSerializable]
    public class Response
    {
        /// <summary>
        /// Set to 0 for an empty success body in ResponseObjectProcessor, and otherwise to the
        /// integer value of the legacy status code.
        /// </summary>
        public int Code { get; set; }

        public string Message { get; set; }
    }
}

/// <summary>
/// Subclasses provide ContentType and the two body formatters. This class chooses the HTTP status
/// and hands the status, content type and body to the send callback.
/// </summary>
public abstract class HttpResponseProcessor
{
    /// <summary>
    /// Writes the actual response and takes the status, content type and body in that order.
    /// </summary>
    private readonly Action<HttpStatusCode, string, string> _sendResponse;
    protected readonly ResponseFormatter Context;
    protected const string SuccessMessage = "Success";
    /// <summary>
    /// UnknownCommand and BadRequest both become 400, and ClientNotFound becomes 403. Any code
    /// missing from this table makes ToHttpStatusCode throw.
    /// </summary>
    private static readonly Dictionary<McOldLegacyStatusCode, HttpStatusCode> StatusCodeMap = new Dictionary<McOldLegacyStatusCode, HttpStatusCode>()
    {
        { McOldLegacyStatusCode.Success, HttpStatusCode.OK },
        { McOldLegacyStatusCode.BadRequest, HttpStatusCode.BadRequest },
        { McOldLegacyStatusCode.UnknownCommand, HttpStatusCode.BadRequest },
        { McOldLegacyStatusCode.ClientNotFound, HttpStatusCode.Forbidden },
        { McOldLegacyStatusCode.InternalError, HttpStatusCode.InternalServerError }
    };

    /// <summary>
    /// The order of checks matters. A JSONP query (responsetype=jsonp, or any callback parameter)
    /// wins over Accept, so ?callback=f with Accept: application/json still gets
    /// JsonResponseProcessor. An XML or JSON Accept gets the object processor, and anything else
    /// gets plain text.
    /// </summary>
    public static HttpResponseProcessor Create(Action<HttpStatusCode, string, string> sendResponse, Dictionary<string, string> query, NameValueCollection headers)
    {
        // This one formatter instance is shared with whichever processor is returned and does all
        // serialization.
        ResponseFormatter context = ResponseFormatter.Create(query, headers, false);
        if (HttpRequestHelpers.IsJsonpRequest(query))
        {
            return new JsonResponseProcessor(sendResponse, context);
        }
        if (HttpRequestHelpers.HeaderContains(headers, HttpRequestHeader.Accept, "application/xml") || HttpRequestHelpers.HeaderContains(headers, HttpRequestHeader.Accept, "application/json"))
        {
            return new ResponseObjectProcessor(sendResponse, context);
        }
        return new PlainTextResponseProcessor(sendResponse, context);
    }

    protected abstract string ContentType { get; }

    protected HttpResponseProcessor(Action<HttpStatusCode, string, string> sendResponse, ResponseFormatter context)
    {
        _sendResponse = sendResponse;
        Context = context;
    }

    /// <summary>
    /// Success is always sent as 200 OK without using StatusCodeMap; only the body shape depends on
    /// the subclass.
    /// </summary>
    public void SendSuccess(object result)
    {
        string body = FormatSuccessBody(result);
        _sendResponse(HttpStatusCode.OK, ContentType, body);
    }

    public void SendUnknownCommand()
    {
        SendError(McOldLegacyStatusCode.UnknownCommand, "Unknown command");
    }

    public void SendBadRequest()
    {
        SendError(McOldLegacyStatusCode.BadRequest, "Bad command arguments");
    }

    public void SendInternalError()
    {
        SendError(McOldLegacyStatusCode.InternalError, "Internal error");
    }

    public void SendClientNotFound()
    {
        SendError(McOldLegacyStatusCode.ClientNotFound, "Client not found error");
    }

    private void SendError(McOldLegacyStatusCode statusCode, string message)
    {
        // The status is resolved before the body is built, so an unmapped code throws
        // GardalorException before anything is sent.
        HttpStatusCode httpStatusCode = ToHttpStatusCode(statusCode);
        string body = FormatError(statusCode, message);
        _sendResponse(httpStatusCode, ContentType, body);
    }

    private static HttpStatusCode ToHttpStatusCode(McOldLegacyStatusCode statusCode)
    {
        if (!StatusCodeMap.TryGetValue(statusCode, out HttpStatusCode httpStatusCode))
        {
            throw new GardalorException($"McHttpResponse: there is no conformity between McHttpStatusCode:\"{statusCode}\" and HttpStatusCode");
        }
        return httpStatusCode;
    }

    protected abstract string FormatSuccessBody(object result);
    protected abstract string FormatError(McOldLegacyStatusCode statusCode, string message);
}

/// <summary>
/// Chosen when Accept asks for XML or JSON. It serializes the result or a Response directly, and
/// the content type comes from the formatter.
/// </summary>
internal class ResponseObjectProcessor : HttpResponseProcessor
{
    public ResponseObjectProcessor(Action<HttpStatusCode, string, string> sendResponse, ResponseFormatter context)
        : base(sendResponse, context)
    {
    }

    protected override string ContentType => Context.ContentType;

    protected override string FormatSuccessBody(object result)
    {
        // A null result still produces a body: a Response with Code 0 and Message "Success".
        if (result == null)
        {
            result = new Gardalor.ClientServer.RawProcessors.ExternalCommands.Response()
            {
                Code = 0,
                Message = SuccessMessage
            };
        }
        return Context.Format(result);
    }

    protected override string FormatError(McOldLegacyStatusCode statusCode, string message)
    {
        // Code carries the legacy enum value, not the HTTP status, so UnknownCommand is sent as
        // HTTP 400 with its own number in Code.
        Gardalor.ClientServer.RawProcessors.ExternalCommands.Response response = new Gardalor.ClientServer.RawProcessors.ExternalCommands.Response()
        {
            Code = (int)statusCode,
            Message = message
        };
        return Context.Format(response);
    }
}

internal class PlainTextResponseProcessor : HttpResponseProcessor
{
    public PlainTextResponseProcessor(Action<HttpStatusCode, string, string> sendResponse, ResponseFormatter context)
        : base(sendResponse, context)
    {
    }

    protected override string ContentType => "text/plain";

    protected override string FormatSuccessBody(object result)
    {
        // The result is serialized first and then placed as text after the header-style lines.
        string body = Context.Format(result);
        return FormatText(McOldLegacyStatusCode.Success, SuccessMessage, body);
    }

    protected override string FormatError(McOldLegacyStatusCode statusCode, string message)
    {
        return FormatText(statusCode, message);
    }

    /// <summary>
    /// Builds Timestamp, Error code and Message lines, then a blank line, then the body.
    /// Body-length appears only for a non-empty body and counts UTF-8 bytes, so "é" counts as 2. An
    /// error therefore ends with an empty line after the blank separator.
    /// </summary>
    private static string FormatText(McOldLegacyStatusCode statusCode, string message, string body = "")
    {
        StringBuilder builder = new StringBuilder();
        // Interpolating the DateTime uses the current culture's default format, so this text
        // depends on the server's culture.
        builder.AppendLine($"Timestamp: {DateTime.UtcNow}");
        builder.AppendLine($"Error code: {(int)statusCode}");
        builder.AppendLine($"Message: {message}");
        if (!string.IsNullOrEmpty(body))
        {
            int bodyLength = Encoding.UTF8.GetBytes(body).Length;
            builder.AppendLine($"Body-length: {bodyLength}");
        }
        builder.AppendLine();
        builder.AppendLine(body);
        return builder.ToString();
    }
}

/// <summary>
/// Used for JSONP requests and sent as application/javascript. Success and error bodies share one
/// envelope with an Info prologue.
/// </summary>
internal class JsonResponseProcessor : HttpResponseProcessor
{
    public JsonResponseProcessor(Action<HttpStatusCode, string, string> sendResponse, ResponseFormatter context)
        : base(sendResponse, context)
    {
    }

    protected override string ContentType => "application/javascript";

    protected override string FormatSuccessBody(object result)
    {
        JsonResult jsonResult = CreateResult(result, McOldLegacyStatusCode.Success, SuccessMessage);
        return Context.Format(jsonResult);
    }

    /// <summary>
    /// Errors pass a null Result, so clients can always read Info.ErrorCode and Info.Message
    /// whatever the outcome.
    /// </summary>
    private static JsonResult CreateResult(object result, McOldLegacyStatusCode statusCode, string message)
    {
        JsonPrologue prologue = new JsonPrologue()
        {
            ErrorCode = (int)statusCode,
            Timestamp = DateTime.UtcNow,
            Message = message
        };
        return new JsonResult()
        {
            Info = prologue,
            Result = result
        };
    }

    protected override string FormatError(McOldLegacyStatusCode statusCode, string message)
    {
        JsonResult jsonResult = CreateResult(null, statusCode, message);
        return Context.Format(jsonResult);
    }

    [Serializable]
    [GardalorSerializable]
    private class JsonPrologue
    {
        public DateTime Timestamp { get; set; }

        public int ErrorCode { get; set; }

        public string Message { get; set; }
    }

    [Serializable]
    [GardalorSerializable]
    private class JsonResult
    {
        public JsonPrologue Info { get; set; }

        public object Result { get; set; }
    }
}

/// <summary>
/// Registers this class as the authenticated handler for the "exportarchive" request.
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "exportarchive", RequestProcessorType = typeof(ExportArchiveProcessor))]

internal class ExportArchiveProcessor : RawRequestProcessor
{
    /// <summary>
    /// The semaphore is static, so at most five exports run at once across every instance.
    /// </summary>
    private static readonly Semaphore _exportSemaphore = new Semaphore(MaxExportTasksCount, MaxExportTasksCount);

    /// <summary>
    /// Holds requests that passed validation but have not yet taken a semaphore slot. The capacity
    /// is only an initial size: the real cap is the count check in Execute. The list is guarded by
    /// _waitingTasksLock.
    /// </summary>
    private static readonly List<ExportArchiveProcessor> _waitingTasks = new List<ExportArchiveProcessor>(MaxWaitingExportTasksCount);

    private static readonly object _waitingTasksLock = new object();

    private readonly IChannelsConfigReader _channelsConfigReader;

    private readonly FrameDecodingService _frameDecodingService;

    private readonly ArchiveScheduler _archiveFramesReceiverFabric;

    private readonly IMultiServerConfigReader _multiServerConfigReader;

    private readonly PlatformServices _platformServices;

    private const int MaxExportTasksCount = 5;

    private const int MaxWaitingExportTasksCount = 5;

    public ExportArchiveProcessor(RequestValidator requestValidator, IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader, FrameDecodingService frameDecodingService, ArchiveScheduler archiveFramesReceiverFabric, IMultiServerConfigReader multiServerConfigReader, PlatformServicesProvider platformServicesProvider)
        : base(requestValidator, authorizator, channelsConfigReader)
    {
        _channelsConfigReader = channelsConfigReader;
        _frameDecodingService = frameDecodingService;
        _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
        _multiServerConfigReader = multiServerConfigReader;
        _platformServices = platformServicesProvider.GetPlatformServices();
    }

    public override void Execute()
    {
        ExternalCommandLog.LogCommand("ExportArchive");

        ReadRequestedChannel();

        ValidateChannel();

        if (!TryGetTimeParameter("fromtime", out DateTime fromtime))
        {
            return;
        }

        if (!TryGetTimeParameter("totime", out DateTime totime))
        {
            return;
        }
        // Defaults apply when the query omits a value: no timestamps, 30 fps, sound off (only the
        // exact text "on" turns it on), and no device export.
        bool usetimestamps = GetQueryValue("usetimestamps", false);
        int fps = GetQueryValue("fps", 30);
        bool sound = GetQueryValue("sound", "off") == "on";
        bool fromDevice = GetQueryValue("fromdevice", false);

        // ValidateInterval has already sent its own error response when it returns false.
        if (!ValidateInterval(fromtime, totime))
        {
            return;
        }

        lock (_waitingTasksLock)
        {
            // Running exports are not in the list. With five running and five waiting, the
            // eleventh request gets 503 instead of blocking, so at most ten requests are held at
            // once.
            if (_waitingTasks.Count >= MaxWaitingExportTasksCount)
            {
                SendResponse(HttpStatusCode.ServiceUnavailable, "The export queue is full. Try later.");
                return;
            }
            _waitingTasks.Add(this);
        }

        // Blocks the request thread with no timeout until a slot frees.
        _exportSemaphore.WaitOne();

        lock (_waitingTasksLock)
        {
            // Removing the entry right after a slot is taken keeps the list limited to requests
            // that are still waiting.
            _waitingTasks.Remove(this);
        }

        // WaitOne sits outside the try block, so Release runs only for a slot actually taken. The
        // finally block frees that slot even when the export throws.
        try
        {
            ExportArchive(SecChannel, fromtime, totime, usetimestamps, fps, sound, fromDevice);
        }
        finally
        {
            _exportSemaphore.Release();
        }
    }

    /// <summary>
    /// Rejects a reversed or empty range, a range over one hour, and a range with no archive, each
    /// with its own status. Exactly 3600 s passes, so 10:00–11:00 is accepted, while 10:00–11:00:01
    /// gets 400.
    /// </summary>
    private bool ValidateInterval(DateTime fromTime, DateTime toTime)
    {
        if (fromTime >= toTime)
        {
            SendResponse(HttpStatusCode.BadRequest, "Parameter \"totime\" must be greater than parameter \"fromtime\"");
            return false;
        }

        if ((toTime - fromTime).TotalSeconds > 3600d)
        {
            SendResponse(HttpStatusCode.BadRequest, $"The time interval should not exceed {3600} seconds");
            return false;
        }

        AuthInfo authInfo = CurrentUser.GetAuthInfo();
        // Asks for at most 50000 original fragments, only to test whether any archive exists in
        // the range.
        int fragmentsCount = _archiveFramesReceiverFabric.CreateFragmentsReceiver(authInfo).GetOriginalFragments(ChannelId, fromTime, toTime, 50000, authInfo).Count;
        if (fragmentsCount == 0)
        {
            SendResponse(HttpStatusCode.NotFound, "Archive not found");
            return false;
        }

        return true;
    }

    private void ExportArchive(Gardalor.Config.SecChannel channel, DateTime fromTime, DateTime toTime, bool useTimestamps, double fps, bool sound, bool fromDevice)
    {
        ArchiveChannelContext context = new ArchiveChannelContext(_archiveFramesReceiverFabric, _channelsConfigReader, _multiServerConfigReader, base.User);
        ArchiveChannelInfo channelInfo = new ArchiveChannelInfo(channel.Id, channel.Name, fromDevice, RotationModes.None, channel.DevTypeId, sound);
        // Both the exporter and its stream are disposed when sending ends, including when SendFile
        // throws.
        using (ArchiveFileExporter exporter = new ArchiveFileExporter(_frameDecodingService, context))
        {
            using (FileStream stream = exporter.ExportToStream(channelInfo, sound, fromTime, toTime, fps, useTimestamps))
            {
                if (stream != null)
                {
                    // Each bound is formatted as dd-MM-yyyy_HH:mm:ss, the two are joined with a
                    // dash, and ".mp4" is appended.
                    string fileName = $"{fromTime.ToString("dd-MM-yyyy_HH:mm:ss")}-{toTime.ToString("dd-MM-yyyy_HH:mm:ss")}.mp4";
                    SendFile(stream, fileName);
                }
                else
                {
                    // A null stream still gets status 200, and the body is the text of
                    // exporter.Result.
                    SendResponse(HttpStatusCode.OK, exporter.Result.ToString());
                }
            }
        }
    }

    /// <summary>
    /// The content length is taken from stream.Length, and all headers are set before the first
    /// Write. The data is then copied in 2097152-byte blocks until Read returns 0.
    /// </summary>
    private void SendFile(Stream stream, string fileName)
    {
        using (ChannelWriter writer = _platformServices.CreateChannelWriter(GetResponse().GetOutputStream(), 5, 0))
        {
            GetResponse().SetContentLength64(stream.Length);
            GetResponse().SetSendChunked(false);
            GetResponse().SetContentType("application/octet-stream");
            GetResponse().AddHeader("Content-disposition", "attachment; filename=" + fileName);
            byte[] buffer = new byte[2097152];
            int bytesRead;
            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                writer.Write(buffer, 0, bytesRead, true);
            }
        }
    }
}
