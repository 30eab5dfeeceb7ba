/*
 * Answers an authenticated HTTP request with archive events of one special event type as a JSON
 * array. SendResponse parses the time range, the required event type and an optional channel, then
 * searches that channel or every channel the archive reader lists and writes the whole result at
 * once. FindEventsJson runs one search built by CreateSearchParams, and AppendEventsJson
 * serializes only events whose raw type passes the HTTP API attribute check. The parsed values
 * live in fields these methods share, so ParseParameters must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Запрос на выдачу специальных событий
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "specialarchiveevents", RequestProcessorType = typeof(SpecialArchiveEventsProcessor))]
class SpecialArchiveEventsProcessor : ChannelRequestProcessorBase
{
    /// <summary>
    /// Passed together with 0 to the search parameters; each request makes only one search, so no
    /// further pages are fetched.
    /// </summary>
    private const int PAGESIZE = 1000;
    private const string EmptyResult = "[]";

    public SpecialArchiveEventsProcessor(ClientRequestValidator requestValidator, Gardalor.Config.IAuthorizator authorizator)
        : base(requestValidator, authorizator)
    {

    }

    protected override void ConfigureResponse()
    {
        HttpResponse.SendChunked = true; //Отвечаем только по чанкам
        // With KeepAlive off the connection is closed after this single response.
        HttpResponse.KeepAlive = false;

        HttpResponse.ContentType = "application/json";
        HttpResponse.ContentEncoding = System.Text.Encoding.UTF8;

        base.ApplyResponseDefaults();
    }

    public override void SendResponse()
    {
        requestReader.InputStream.Close();
        // When ParseParameters returns false the request ends here with no further output from
        // this method.
        if (!ParseParameters())
            return;

        var archReader = ServerContext.GetArchiveEventsReader();

        // Guid.Empty means no usable channelid was given, so the search covers every channel the
        // archive reader returns.
        Guid[] channelids =
                       channelId != Guid.Empty ? 
                       new Guid[] { channelId } 
                       : archReader.GetChannels().Select(t => t.Id).ToArray();

        string result = string.Empty;
        result = FindEventsJson(channelids, archReader, result);
        // An empty string means no event passed the filter, and the client then receives [].
        if (string.IsNullOrEmpty(result))
            result = EmptyResult;

        var responseWriter = new StreamWriter(HttpResponse.OutputStream, System.Text.Encoding.UTF8);
        responseWriter.AutoFlush = true;
        // Disposing the writer also closes the response output stream, which ends the chunked
        // response.
        using (responseWriter)
        {
            responseWriter.Write(result);
        }
    }

    /// <summary>
    /// Парсим параметры
    /// </summary>
    bool ParseParameters()
    {
        // Each check returns false on the first missing or invalid value; of these, only the
        // eventid check writes its own message here.
        if (!HasQueryString())
            return false;

        if (!TryGetParam("starttime", ref fromTime))
            return false;

        if (!TryGetParam("endtime", ref toTime))
            return false;

        if (!TryGetParamGuid("eventid", out eventTypeId))
        {
            WriteResponse("eventid is required");
            return false;
        }

        // The result is not checked: a missing or unparsable channelid leaves Guid.Empty, which
        // SendResponse treats as all channels.
        TryGetParamGuid("channelid", out channelId);

        return true;
    }

    bool TryGetParamGuid(string name, out Guid value)
    {
        // Guid.TryParse also sets value to Guid.Empty when it fails, so a false result always
        // leaves Guid.Empty.
        value = Guid.Empty;
        if (!parametersReader.ContainsKey(name))
            return false;

        return Guid.TryParse(parametersReader[name], out value);
    }

    SpecialEventsSearchParams CreateSearchParams(IEnumerable<Guid> channelIds, Guid eventId)
    {
        // Channels are a strict selection of the given ids, every event category is allowed, and
        // the range comes from the parsed fromTime and toTime fields.
        return new SpecialEventsSearchParams(
                          SelectedItemsStrict<Guid>.CreateStrictSelective(channelIds),
                          eventId,
                          SelectedItems<EventCategories>.CreateAll(),
                          fromTime, toTime,
                          true, /*Логика И*/
                          0, PAGESIZE, null, null);
    }

    string FindEventsJson(IEnumerable<Guid> channelIds, IArchiveEventsReader archReader, string json)
    {
        SpecialEventsSearchParams eventsSearch = CreateSearchParams(channelIds, eventTypeId);
        var searchResult = archReader.FindSpecialEvents(eventsSearch);
        json = AppendEventsJson(searchResult, json);
        return json;
    }

    string AppendEventsJson(FindSpecialEventsResult searchResult, string json)
    {
        // Serialized events are joined with commas inside enclosing brackets, so several
        // matches form a single JSON array.
        foreach (IArchiveEvent evnt in searchResult.Events)
        {
            // Events whose raw type lacks the HTTP API attribute are skipped, so events found by
            // the search can be missing from the output.
            var rawEventType = evnt.RawEvent.GetType();
            if (!HttpApiAttributeChecker.HasHttpApiAttribute(rawEventType))
                continue;

            EventDescription eventDescription = DeviceTypeCatalog.GetEventConverter().EventDescriptions[rawEventType.GUID];
            ArchEvent archEvent = new ArchEvent(evnt.RawEvent, evnt.ChannelId, evnt.EventCategory, null, eventDescription);
            // For example, matching events A and B build [A, then [A,B, and the step below adds
            // the closing bracket to give [A,B]; with no match json stays empty and no bracket is
            // added.
            json += (json.Length == 0 ? "[" : ",") + serializer.Serialize(archEvent);
        }

        if (json.Length > 0)
            json += "]";

        return json;
    }

    /// <summary>
    /// Filled by ParseParameters and read by CreateSearchParams, FindEventsJson and SendResponse.
    /// </summary>
    DateTime fromTime;
    DateTime toTime;
    readonly EventJsonSerializer serializer = new EventJsonSerializer();
    Guid eventTypeId = Guid.Empty;
    Guid channelId = Guid.Empty;
}
