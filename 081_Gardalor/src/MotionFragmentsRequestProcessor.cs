/*
 * Answers authenticated, licensed motion fragment requests. After parsing the query, it either
 * forwards the query to target server URLs and relays their body, or reads motion-detection events
 * for the permitted cameras itself. Those events come from the motion archive, and also from the
 * cloud archive when the main server lists one. They are merged into fragments and written as
 * serialized text. Request, response and query come from the base class, and every parse failure
 * has already sent its own error response.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors.MotionFragments;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using ArchiveInfoService = IArchiveServerInfoSource;

[RawRequestProcessorRegInfo(
    RequestProcessorType = typeof(MotionFragmentsRequestProcessor),
    RequestName = "motionfragments",
    NeedAuth = true,
    NeedLicense = true)]
internal class MotionFragmentsRequestProcessor : RequestProcessorBase
{
    private readonly IAuthorizator _authorizator;
    private readonly IVideoServerProvider _videoServerProvider;
    private readonly ArchiveInfoService _archiveInfoService;
    /// <summary>
    /// Created once per processor; it turns the ordered events into merged fragments.
    /// </summary>
    private readonly MotionFragmentMerger _motionFragmentsProcessor;

    public MotionFragmentsRequestProcessor(
        IAuthorizator authorizator,
        IVideoServerProvider videoServerProvider,
        ArchiveInfoService archiveInfoService)
    {
        _authorizator = authorizator;
        _videoServerProvider = videoServerProvider;
        _archiveInfoService = archiveInfoService;
        _motionFragmentsProcessor = new MotionFragmentMerger();
    }

    // The request, its answer, query and user as this processor names them: the base's own.
    private HttpListenerRequest Request => HttpRequestContext;

    private ProcessorHttpResponse Response => GetResponse();

    private Dictionary<string, string> Query => QueryParameters;

    /// <summary>
    /// Re-evaluated on every access, so the archive-rights filter below asks the authorizator once
    /// per camera.
    /// </summary>
    private User User => _authorizator.TryGetAuthenticatedUser(ChannelAccessContext);

    /// <summary>
    /// Fetched from the logger factory on each use rather than held in a field.
    /// </summary>
    private static IMcLogger RequestLog => LoggerFactory.GetLogger("Access");

    public override void Process()
    {
        RequestLog.LogInfo("MotionFragments");

        // The request body is never read: all input arrives in the query string.
        Request.InputStream.Close();

        if (!ParseRequestParams(out var requestParams))
        {
            return;
        }

        var outputSerializer = JsonMotionFragmentsSerializer.Create(
            Query,
            Request.QueryString,
            true);

        if (!requestParams.ServerUrls.IsUrlsNullOrEmpty())
        {
            SendRequestBodyTargetServer(
                requestParams.ServerUrls,
                outputSerializer);
            return;
        }

        // The names in RemoteQueryOptions differ from their meaning here: PageSize carries the
        // "limit" parameter and PageIndex carries "mergetolerancesec".
        var motionFragments = GetMotionFragments(
            requestParams.StartTime,
            requestParams.EndTime,
            requestParams.ClientIds,
            requestParams.PageSize,
            requestParams.PageIndex);

        string outputString = outputSerializer.GetFragmentsString(motionFragments);

        // ContentLength is the UTF-8 byte count, not the character count, so non-ASCII text is
        // still framed correctly.
        byte[] outBuffer = Encoding.UTF8.GetBytes(outputString);
        Response.SetContentType(outputSerializer.ContentType);
        Response.ContentLength = outBuffer.Length;
        Response.OutputStream.Write(outBuffer, 0, outBuffer.Length);
    }

    private List<MotionFragment> GetMotionFragments(
        DateTime startDate,
        DateTime endDate,
        List<Guid> camerasIds,
        int limit,
        int tolerance)
    {
        // Reading starts six minutes before startDate, so events that began shortly before the
        // window can still be read. The SkipWhile below then drops leading events whose motion
        // ended before startDate.
        var correctedStartDate = startDate.AddMinutes(-6);

        var motionDetectedEvents = GetMotionDetectedEvents(
            correctedStartDate,
            endDate,
            camerasIds,
            limit,
            ArchiveTypes.Motiondetection);

        var motionDetectedEventsFromCloudArchive = new List<IArchiveEvent>();
        if (IsCloudArchiveAvailable(_archiveInfoService))
        {
            motionDetectedEventsFromCloudArchive = GetMotionDetectedEvents(
                correctedStartDate,
                endDate,
                camerasIds,
                limit,
                ArchiveTypes.Cloud);
        }

        // Both sources are combined, duplicates removed by ArchiveEventComparer, and sorted by
        // event time. SkipWhile only trims from the front: once one event ends at or after
        // startDate, later events are kept whatever their end time. The cast holds because every
        // query asks for the MotionDetectedEvent type id.
        var events = motionDetectedEvents
            .Concat(motionDetectedEventsFromCloudArchive)
            .Distinct(new ArchiveEventComparer())
            .OrderBy(x => x.RawEvent.EventTime)
            .SkipWhile(x => ((MotionDetectedEvent)x.RawEvent).EndMotionTimeUtc < startDate);

        List<MotionFragment> fragments;
        // Tolerance arrives in seconds and is scaled by 1000 before merging, so 5 becomes 5000.
        // Zero or a negative value uses the overload without a tolerance.
        if (tolerance > 0)
        {
            fragments = _motionFragmentsProcessor.MergeFragmentParts(events, tolerance * 1000, limit);
        }
        else
        {
            fragments = _motionFragmentsProcessor.MergeFragmentParts(events, limit);
        }

        return fragments;
    }

    private List<IArchiveEvent> GetMotionDetectedEvents(
        DateTime fromTime,
        DateTime toTime,
        List<Guid> camerasIds,
        int eventsReadLimit,
        ArchiveTypes archiveType)
    {
        var specialEvents = new List<IArchiveEvent>();

        // Cameras are queried in batches of five. For example, 12 ids give Ceiling(2.4) = 3
        // requests with 5, 5 and 2 ids, and an empty list gives none. Because the read limit
        // applies to each batch, the combined list can exceed it before merging.
        var requestCount = (int)Math.Ceiling(camerasIds.Count / 5.0);

        for (int request = 0; request < requestCount; request++)
        {
            var channel = camerasIds.Skip(request * 5).Take(5).ToList();

            var findSpecialEventsOptions = CreateFindSpecialEventsOptions(fromTime, toTime, channel, archiveType, eventsReadLimit);
            var foundEvents = FindSpecialEvents(findSpecialEventsOptions);

            specialEvents.AddRange(foundEvents);
        }

        return specialEvents;
    }

    private List<IArchiveEvent> FindSpecialEvents(FindSpecialEventsOptions findOptions)
    {
        // The found events come back through the out parameter; the call's own return value is not
        // used.
        _videoServerProvider
            .ArchiveReader
            .FindSpecialEvents(findOptions, out var specialEvents);

        return specialEvents;
    }

    private FindSpecialEventsOptions CreateFindSpecialEventsOptions(
        DateTime fromTime,
        DateTime toTime,
        List<Guid> camerasIds,
        ArchiveTypes archiveType,
        int eventsReadLimit)
    {
        // The options select exactly the given cameras, all event categories, and the event type
        // identified by MotionDetectedEvent's GUID.
        var camerasIdsStrict = SelectedItemsStrict<Guid>.CreateStrictSelective(camerasIds);
        var ec = SelectedItems<EventCategories>.CreateAll();

        var eventId = typeof(MotionDetectedEvent).GUID;

        return new FindSpecialEventsOptions(
            camerasIdsStrict,
            eventId,
            ec,
            fromTime,
            toTime,
            true,
            0,
            eventsReadLimit,
            null,
            archiveType,
            null,
            true,
            null);
    }

    /// <summary>
    /// True only when the archive server infos hold a non-null entry for this server's id and that
    /// entry's archive types include Cloud.
    /// </summary>
    private bool IsCloudArchiveAvailable(ArchiveInfoService archiveInfoService)
    {
        Guid mainArchiveId = _videoServerProvider.ServerUid;

        if (!archiveInfoService.GetArchiveServerInfos().TryGetValue(mainArchiveId, out var archiveInfo))
            return false;

        if (archiveInfo == null)
            return false;

        return archiveInfo.AvailableArchiveTypes != null &&
               archiveInfo.AvailableArchiveTypes.Contains(ArchiveTypes.Cloud);
    }

    /// <summary>
    /// Both target URLs are rebuilt as motionfragments requests carrying this request's query, and
    /// the caller's auth info is attached. The async GET and body read are blocked on, and the body
    /// is relayed as is with the serializer's content type. Any exception is answered with 500 and
    /// its message.
    /// </summary>
    private void SendRequestBodyTargetServer(
        ServerUrls serverUrls,
        JsonMotionFragmentsSerializer jsonMotionFragmentsSerializer)
    {
        var localUrl = configureServerUrl(serverUrls.LocalUrl);
        var externalUrl = configureServerUrl(serverUrls.ExternalUrl);
        var serverUrlsLocal = new ServerUrls(localUrl, externalUrl);

        try
        {
            var headers = new ForwardHeaders();
            HttpClientHelper.SetAuthInfo(headers, User.GetAuthInfo());

            var outputBuffer = HttpClientHelper.GetAsync(headers, serverUrlsLocal)
                .GetAwaiter()
                .GetResult()
                .Content
                .ReadAsByteArrayAsync()
                .GetAwaiter()
                .GetResult();

            Response.SetContentType(jsonMotionFragmentsSerializer.ContentType);
            Response.ContentLength = outputBuffer.Length;
            Response.OutputStream.Write(outputBuffer, 0, outputBuffer.Length);
        }
        catch (Exception ex)
        {
            SendResponse(HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    /// Each rejection sends its own response before returning false. Parse exceptions from Guid,
    /// DateTime or int values fall to the catch and are answered with 400 and their message.
    /// </summary>
    private bool ParseRequestParams(out RemoteQueryOptions inputRequestParams)
    {
        inputRequestParams = new RemoteQueryOptions();

        try
        {
            if (Request.RawUrl.IndexOf('?') == -1)
            {
                SendResponse(HttpStatusCode.BadRequest, "Input parameters required");
                return false;
            }

            var targetServerUrl = Request.QueryString.Get("targetserverurl");
            var targetExternalServerUrl = Request.QueryString.Get("targetexternalserverurl");

            inputRequestParams.ServerUrls = new ServerUrls(targetServerUrl, targetExternalServerUrl);
            // When any target URL is given, parsing stops here. Camera ids, times and limits then
            // travel only inside the forwarded query.
            if (!inputRequestParams.ServerUrls.IsUrlsNullOrEmpty())
            {
                return true;
            }

            if (Query.ContainsKey("camerasids"))
            {
                var camerasIdsValue = Query["camerasids"];
                // Split() with no arguments splits on whitespace. Two ids separated by a space
                // give two Guids, while doubled separators produce empty entries that Guid.Parse
                // rejects.
                var camerasIds = camerasIdsValue
                    .Split()
                    .Select((string cameraIdStr) => Guid.Parse(cameraIdStr))
                    .ToList();
                inputRequestParams.ClientIds = camerasIds;
            }
            else
            {
                SendResponse(HttpStatusCode.BadRequest, "Channels Ids required");
                return false;
            }

            // Cameras the user has no archive rights for are dropped, and 403 is sent if none
            // remain.
            inputRequestParams.ClientIds.RemoveAll(id => !_authorizator.IsGrantedArchiveForUser(User, id));
            if (!inputRequestParams.ClientIds.Any())
            {
                SendResponse(HttpStatusCode.Forbidden, "Access denied");
                return false;
            }

            if (Query.ContainsKey("fromtime"))
            {
                // AdjustToUniversal converts a time carrying an offset to UTC, so a +03:00 value
                // moves back three hours. SpecifyKind then marks the result as UTC.
                var fromTime = DateTime.Parse(Query["fromtime"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                inputRequestParams.StartTime = DateTime.SpecifyKind(fromTime, DateTimeKind.Utc);
            }

            if (Query.ContainsKey("totime"))
            {
                var toTime = DateTime.Parse(Query["totime"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                inputRequestParams.EndTime = DateTime.SpecifyKind(toTime, DateTimeKind.Utc);
            }

            if (Query.ContainsKey("limit"))
            {
                // Absent keys leave whatever values RemoteQueryOptions starts with.
                var eventsReadLimit = int.Parse(Query["limit"]);
                inputRequestParams.PageSize = eventsReadLimit;
            }

            if (Query.ContainsKey("mergetolerancesec"))
            {
                var mergeTolerance = int.Parse(Query["mergetolerancesec"]);
                inputRequestParams.PageIndex = mergeTolerance;
            }

            return true;
        }
        catch (Exception ex)
        {
            SendResponse(HttpStatusCode.BadRequest, ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Appends every query pair except the two target URL keys, which are matched
    /// case-insensitively, with both key and value escaped. For base B and the query {limit: 10,
    /// targetserverurl: X}, the result is "B/motionfragments?limit=10&amp;", which keeps the
    /// trailing ampersand.
    /// </summary>
    private string configureServerUrl(string url)
    {
        var serverUrl = string.Format("{0}/motionfragments?", url);

        foreach (var pair in Query)
        {
            if (string.Equals(pair.Key, "targetserverurl", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(pair.Key, "targetexternalserverurl", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            serverUrl += string.Format("{0}={1}&", Uri.EscapeDataString(pair.Key), Uri.EscapeDataString(pair.Value ?? string.Empty));
        }

        return serverUrl;
    }
}
