/*
 * Serves the authenticated "specialarchiveevents" request. It reads a count, a time range, a
 * required event id and an optional channel id from the query, searches the archive for matching
 * special events, and writes them as a UTF-8 JSON array in a chunked response. ProcessRequest
 * drives the flow: parameter extraction, channel selection, search, then serialization in
 * BuildResponseFromEvents. Parsed values live in instance fields, so they are valid only after
 * ExtractParams succeeds within the same request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "specialarchiveevents", RequestProcessorType = typeof(SpecialArchiveEventsRequestProcessor))]
class SpecialArchiveEventsRequestProcessor : AuthorizedRequestProcessor
{
	private readonly HttpEventJsonFormatter _jsonConverter;
	/// <summary>
	/// Passed after 0 as the final argument when the search parameters are built.
	/// </summary>
	private const int MaxReturningItems = 1000;

	/// <summary>
	/// Written when no events survive filtering, so the client always receives a JSON array.
	/// </summary>
	const string EmptyArray = "[]";

	private DateTime _dateTimeBegin;
	private DateTime _dateTimeEnd;
	private readonly ArchiveEventsReaderFactory _archiveEventsReaderFactory;
	private Guid _eventId = Guid.Empty;
	private Guid _channelId = Guid.Empty;

	public SpecialArchiveEventsRequestProcessor(RequestValidator requestValidator, IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader, 
		ArchiveEventsReaderFactory archiveEventsReaderFactory)
		: base(requestValidator, authorizator, channelsConfigReader)
	{
		_jsonConverter = new HttpEventJsonFormatter(channelsConfigReader);
		_archiveEventsReaderFactory = archiveEventsReaderFactory;
	}

	protected override void ConfigureResponse()
	{
		HttpResponse.SendChunked = true;
		HttpResponse.KeepAlive = false;
		HttpResponse.ContentType = "application/json";
		HttpResponse.ContentEncoding = Encoding.UTF8;
		base.PreProcessRequest();
	}

	public override void ProcessRequest()
	{
		// The request body is not used, so the input stream is closed before anything else.
		HttpRequestContext.InputStream.Close();

		// A parameter failure ends the request without writing any results.
		if (!ExtractParams())
			return;

		var archiveEventsReader = _archiveEventsReaderFactory.CreateArchiveEventsReader();
		Guid[] channelIdsArray;

		// A given channel id limits the search to that channel. Otherwise every channel the
		// archive reader lists is searched.
		if (_channelId != Guid.Empty)
			channelIdsArray = new[] { _channelId };
		else
			channelIdsArray = archiveEventsReader.GetChannels().Select(t => t.Id).ToArray();

		var result = "";
			
		result = GetListOfSpecialEventsFromArchive(channelIdsArray, archiveEventsReader, result);

		if (string.IsNullOrEmpty(result)) result = EmptyArray;

		var responseStream = new StreamWriter(HttpResponse.OutputStream, Encoding.UTF8) { AutoFlush = true };
		// Disposing the writer also closes the response output stream.
		using (responseStream)
			responseStream.Write(result);
	}

	private bool ExtractParams()
	{
		if (!base.ExtractCount())
			return false;

		if (!base.ExtractDateTime("starttime", ref _dateTimeBegin))
			return false;

		if (!base.ExtractDateTime("endtime", ref _dateTimeEnd))
			return false;

		// Only eventid reports its own error here. A missing or unparseable value rejects the
		// request.
		if (!ExtractGuid("eventid", out _eventId))
		{
			ReturnError("eventid is required");
			return false;
		}

		// channelid is optional. A missing or unparseable value stays Guid.Empty, which selects
		// all channels.
		ExtractGuid("channelid", out _channelId);

		return true;
	}

	/// <summary>
	/// Returns false when the parameter is absent or is not a valid GUID, and value is Guid.Empty
	/// in both cases.
	/// </summary>
	private bool ExtractGuid(string paramName, out Guid value)
	{
		value = Guid.Empty;
		if (!QueryParameters.ContainsKey(paramName))
			return false;
		return Guid.TryParse(QueryParameters[paramName], out value);
	}

	private SpecialEventsSearchParams CreateSpecialEventsSearchParams(IEnumerable<Guid> channelIds, Guid eventId)
	{
		return new SpecialEventsSearchParams(
			SelectedItemsStrict<Guid>.CreateStrictSelective(channelIds),
			eventId,
			SelectedItems<EventCategories>.CreateAll(),
			_dateTimeBegin, _dateTimeEnd, true, 0, MaxReturningItems);
	}

	private string GetListOfSpecialEventsFromArchive(IEnumerable<Guid> channelIdsArray, IArchiveEventsReader archiveEventsReader,
		string response)
	{
		var searchParams = CreateSpecialEventsSearchParams(channelIdsArray, _eventId);
		var result = archiveEventsReader.FindSpecialEvents(searchParams);

		response = BuildResponseFromEvents(result, response);
		return response;
	}

	private string BuildResponseFromEvents(FindSpecialEventsResult events, string response)
	{
		foreach (var ev in events.Events)
		{
			// Events whose runtime type is not used in the HTTP API are skipped. The event
			// description is looked up by that type's GUID.
			if (HttpEventDescriptionBuilder.IsUsedInHttpApi(ev.RawEvent.GetType()))
			{
				var eventDescription = DefaultSettingsProvider.GetInstance().EventDescriptions[ev.RawEvent.GetType().GUID];
				var eventForStringConverting = new EventSerializationContext(ev.RawEvent, ev.ChannelId, ev.EventCategory, null, eventDescription);
				var eventString = _jsonConverter.SerializeEvent(eventForStringConverting);
				// Serialized events are joined with commas and wrapped in brackets after the loop.
				response += (string.IsNullOrEmpty(response) ? "" : ",") + eventString;
			}
		}

		// For two serialized events A and B, response grows from "" to "A" to "A,B", and "[A,B]"
		// is returned. With no events it stays empty and the caller substitutes "[]".
		return string.IsNullOrEmpty(response) ? response : "[" + response + "]";
	}
}
