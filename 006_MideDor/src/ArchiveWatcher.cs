/*
 * Builds a list of archive fragments for an ONVIF device by polling its recording search service
 * and giving each fragment an RTSP replay path and port. InitializeClients must run before
 * GetArchiveFragments, because the search and replay clients are only assigned there.
 * GetArchiveFragments first reads every recording to get an overall time span. It then builds
 * fragments from IsRecording events, and falls back to one fragment per recording only when no
 * such event is found. Replay endpoints are fetched once per recording token and cached for the
 * lifetime of the instance.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Storage.Archive;
using Basic.Utils.Network;
using MideDor.OnvifRecordingSearch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Replay = MideDor.OnvifReplay;
using Tt = Gardalor.ClientServer.Onvif.ServiceReferences.Schema;

internal sealed class ArchiveWatcher : OnvifCameraBase
{
    /// <summary>
    /// Both are ISO 8601 durations, one minute and thirty seconds, passed as time arguments to the
    /// search and result calls.
    /// </summary>
    private const string _recordingsLimit = "PT1M";
    private const string _eventsLimit = "PT30S";

    private const int _responseTimeout = 1000;

    /// <summary>
    /// Each results poll asks for between 1 and 200 items.
    /// </summary>
    private const int _maxResults = 200;
    private const int _fisrtResult = 1;
    /// <summary>
    /// Used both as the key into the external port storage and as the fallback port when the replay
    /// URI has no usable port.
    /// </summary>
    private const int _defaultRtspPort = 554;

    private readonly ExternalNetworkPortInfo _externaRtspPort;
    private const string _rtspPrefix = "rtsp://";

    /// <summary>
    /// A single empty scope and an empty event filter are shared by all instances and passed
    /// unchanged to every search.
    /// </summary>
    private static readonly SearchScope ScopeForCutsAll = new SearchScope();

    private static readonly MideDor.OnvifRecordingSearch.EventFilter _allEvents = new MideDor.OnvifRecordingSearch.EventFilter();

    private static readonly Tt.StreamSetup ReplayStreamSetup = new Tt.StreamSetup {
        Stream = Tt.StreamType.RTPUnicast,
        Transport = new Tt.Transport {Protocol = Tt.TransportProtocol.RTSP}
    };

    private SearchPortClient _searchClient;
    private Replay.ReplayPortClient _replayClient;
    /// <summary>
    /// Keyed by recording token and filled only by GetReplayEndpoint, so GetReplayUri runs at most
    /// once per token per instance.
    /// </summary>
    private readonly Dictionary<string, ReplayEndpoint> _replayEndpoints = new Dictionary<string, ReplayEndpoint>();

    public ArchiveWatcher(ConnectionParameters conParams, SubStreamParameters[] subStreamParameters)
        : base(conParams, subStreamParameters, false, true)
    {
        _externaRtspPort = conParams.ExternalNetworkPortStorage[_defaultRtspPort];
    }

    public void InitializeClients()
    {
        LoadCapabilities();
        _searchClient = ClientFactory.CreateRecordingSearchClient();
        _replayClient = ClientFactory.CreateReplayClient();
    }

    public List<ArchiveFragmentWithMediaPathAndPort> GetArchiveFragments(DateTime from, DateTime to)
    {
        List<RecordingInformation> recordings = FindRecordings();

        DateTime earliest, latest;
        // With no recordings, the requested interval itself becomes the span used to filter event
        // sessions.
        if (recordings.Count == 0)
        {
            earliest = from;
            latest = to;
        }
        else
        {
            // The span is the union of all recordings, for example 08:00–09:00 and 10:00–12:00
            // give 08:00–12:00.
            earliest = recordings.Min(ri => ri.EarliestRecording);
            latest = recordings.Max(ri => ri.LatestRecording);
        }

        List<ArchiveFragmentWithMediaPathAndPort> fragments;
        // The event path wins whenever at least one IsRecording event exists, even if it yields an
        // empty list.
        if (TryQueryRecordsByEvents(from, to, earliest, latest, out fragments))
        {
            return fragments;
        }

        fragments = QueryRecordings(from, to, recordings);
        return fragments;
    }

    /// <summary>
    /// Events are searched over from..to, but sessions are then filtered against earliest..latest,
    /// not against the requested interval.
    /// </summary>
    private bool TryQueryRecordsByEvents(DateTime from, DateTime to, DateTime earliest, DateTime latest, out List<ArchiveFragmentWithMediaPathAndPort> fragments)
    {
        List<FindEventResult> events = FindEvents(from, to);
        fragments = null;
        if (events.Count == 0) { return false; }

        fragments = QueryRecords(earliest, latest, events);
        return true;
    }

    private List<RecordingInformation> FindRecordings()
    {
        string searcheToken = _searchClient.FindRecordings(ScopeForCutsAll, _responseTimeout, _recordingsLimit);

        var result = new List<RecordingInformation>();
        FindRecordingResultList fRRL;
        // Polls with the same search token until the state is Completed or Unknown; any other
        // state triggers another call straight away.
        do
        {
            fRRL = _searchClient.GetRecordingSearchResults(searcheToken, _fisrtResult, _maxResults, _eventsLimit);
            if (fRRL.RecordingInformation != null) { result.AddRange(fRRL.RecordingInformation); }
        } while (fRRL.SearchState != SearchState.Completed && fRRL.SearchState != SearchState.Unknown);

        return result;
    }

    private List<ArchiveFragmentWithMediaPathAndPort> QueryRecordings(DateTime from, DateTime to, ICollection<RecordingInformation> recordings)
    {
        var result = new List<ArchiveFragmentWithMediaPathAndPort>(recordings.Count);
        foreach (RecordingInformation recording in recordings)
        {
            DateTime start, end;
            // A recording whose earliest and latest times are equal is given the requested
            // interval, so it always passes the overlap test.
            if (recording.EarliestRecording != recording.LatestRecording)
            {
                start = recording.EarliestRecording;
                end = recording.LatestRecording;
            }
            else
            {
                start = from;
                end = to;
            }

            // Keeps any recording that overlaps the request without clipping it, so from 10:00 to
            // 11:00 keeps 10:50–11:20 whole and drops 11:30–12:00.
            if (start > to || end < from)
                continue;

            ArchiveFragmentWithMediaPathAndPort newSess = CreateSess(start, end, recording.RecordingToken);
            result.Add(newSess);
        }

        return result;
    }

    private List<FindEventResult> FindEvents(DateTime q1, DateTime q2)
    {
        var result = new List<FindEventResult>();
        string searcheToken = _searchClient.FindEvents(q1, q2, ScopeForCutsAll, _allEvents, true, _responseTimeout, _recordingsLimit);
        FindEventResultList fRRL;
        do
        {
            fRRL = _searchClient.GetEventSearchResults(searcheToken, _fisrtResult, _maxResults, _eventsLimit);
            if (fRRL.Result != null) { result.AddRange(fRRL.Result); }
        } while (fRRL.SearchState != SearchState.Completed && fRRL.SearchState != SearchState.Unknown);

        // Keeps only events whose first SimpleItem is named IsRecording, ignoring case, and sorts
        // them by time so QueryRecords can pair each start with the next end.
        List<FindEventResult> recordingEvents = result.Where(ev =>
        {
            XmlElement sourceElem = GetEventSource(ev);
            string sourceAttr = sourceElem?.Attributes["Name"]?.Value;
            return sourceAttr != null && IntParser.EqualsIgnoreCase(sourceAttr, "IsRecording");
        }).OrderBy(recEvent => recEvent.Time).ToList();

        return recordingEvents;
    }
    private static XmlElement GetEventSource(FindEventResult b)
    {
        // The XmlElement indexer returns the first child with that exact qualified name, so the tt
        // prefix must match literally; any missing level yields null.
        XmlElement dataElem = b.Event?.Message["tt:Data"];
        XmlElement sourceElem = dataElem?["tt:SimpleItem"];
        return sourceElem;
    }
    /// <summary>
    /// Pairs each event whose Value is true with the next event that is not. For example, true at
    /// 10:00, false at 10:05 and true at 10:10, with bounds 09:00–11:00, give 10:00–10:05 and
    /// 10:10–11:00.
    /// </summary>
    private List<ArchiveFragmentWithMediaPathAndPort> QueryRecords(DateTime requestedStart, DateTime requestedEnd, IList<FindEventResult> events)
    {
        var result = new List<ArchiveFragmentWithMediaPathAndPort>();

        int i = 0;
        while (i < events.Count)
        {
            // Ищем начало сессии
            int nextSessionStartIndex = FindIndex(events, i, IsRecordingState);
            // The index is advanced before the -1 check so that a later continue resumes after the
            // skipped start event.
            i = nextSessionStartIndex + 1;
            if (nextSessionStartIndex == -1) { break; }

            DateTime sessionStart = events[nextSessionStartIndex].Time;

            // Нас интересует только то, что началось в границах запрашиваемого интервала
            if ((requestedStart.CompareTo(sessionStart) > 0))
                continue;

            // Начиная с конца события - ищем конец сессии
            int nextSessionEndsIndex = FindIndex(events, i, CheckNotRecordingState);
            // The end search starts at index 1 or later, so a value greater than 0 means found. An
            // unclosed session ends at requestedEnd and therefore always passes the next check.
            DateTime currSessionEnd = (nextSessionEndsIndex > 0) ? events[nextSessionEndsIndex].Time : requestedEnd;
            // Также нас интересует только то, что завершилось до конца запрашиваемого интервала
            if (currSessionEnd <= requestedEnd)
            {
                // A repeated true event before the end is skipped by the end search, so true at
                // 10:00 and 10:02 followed by false at 10:05 give one fragment 10:00–10:05.
                string token = events[nextSessionStartIndex].RecordingToken;
                ArchiveFragmentWithMediaPathAndPort newSess = CreateSess(sessionStart, currSessionEnd, token);
                result.Add(newSess);
            }

            if (nextSessionEndsIndex == -1) { break; }
            i = nextSessionEndsIndex + 1;
        }

        return result;
    }

    private ArchiveFragmentWithMediaPathAndPort CreateSess(DateTime start, DateTime end, string token)
    {
        ReplayEndpoint endpoint = GetReplayEndpoint(token);
        var fragment = new ArchiveFragmentWithMediaPathAndPort(start, end, endpoint.mediaPath, endpoint.port);
        return fragment;
    }

    private ReplayEndpoint GetReplayEndpoint(string token)
    {
        ReplayEndpoint endpoint;
        if (_replayEndpoints.TryGetValue(token, out endpoint))
        {
            return endpoint;
        }

        string uri = _replayClient.GetReplayUri(ReplayStreamSetup, token);
        // Only the exact lowercase prefix is removed before the rest is handed to
        // NetworkAddressHelper for the path and port.
        if (uri.StartsWith(_rtspPrefix))
        {
            uri = uri.Substring(_rtspPrefix.Length);
        }

        string mediaPath = NetworkAddressHelper.GetAddressPart(uri, AddressPart.Path, string.Empty);
        int port = GetRtspPort(uri);
        endpoint = new ReplayEndpoint(mediaPath, port);
        _replayEndpoints.Add(token, endpoint);
        return endpoint;
    }

    private int GetRtspPort(string uri)
    {
        int port;
        // An externally defined port always wins. Otherwise the port comes from the URI, and 554
        // is used when that part is empty or not an integer.
        if (_externaRtspPort.IsExternallyDefined)
        {
            port = _externaRtspPort.PortValue;
        }
        else
        {
            string portText = NetworkAddressHelper.GetAddressPart(uri, AddressPart.Port, string.Empty);
            if (!int.TryParse(portText, out port))
            {
                port = _defaultRtspPort;
            }
        }
        return port;
    }

    /// <summary>
    /// Linear scan from i inclusive, returning -1 when nothing matches or when i is already past
    /// the end.
    /// </summary>
    private static int FindIndex(IList<FindEventResult> events, int i, Predicate<FindEventResult> match)
    {
        for (int j = i; j < events.Count; j++)
        {
            if (match(events[j]))
            {
                return j;
            }
        }
        return -1;
    }
    /// <summary>
    /// Any event whose Value is missing or not true counts as the end of a session.
    /// </summary>
    private static bool CheckNotRecordingState(FindEventResult b) => !IsRecordingState(b);

    private static bool IsRecordingState(FindEventResult b)
    {
        XmlElement sourceElem = GetEventSource(b);
        string valueAttr = sourceElem?.Attributes["Value"]?.Value;
        return (valueAttr != null && IntParser.EqualsIgnoreCase(valueAttr, "true"));
    }

    private class ReplayEndpoint
    {
        public readonly string mediaPath;
        public readonly int port;

        public ReplayEndpoint(string mediaPath, int port)
        {
            this.mediaPath = mediaPath;
            this.port = port;
        }
    }
}
