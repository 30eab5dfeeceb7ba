/*
 * Builds a list of archive fragments for a time range from an ONVIF device's recording search and
 * replay services. InitializeClients must run first, because every other call goes through the
 * clients it creates. GetArchives first tries the "IsRecording" events in the range and pairs
 * start and stop events into fragments. If there are no such events, it falls back to one fragment
 * per recording. Each fragment gets its RTSP path from GetReplayUri, and its port either from the
 * external port storage or from that URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Storage.Archive;
using Basic.Utils.Network;
using MideDor.OnvifRecordingSearch;
using MideDor.OnvifReplay;

internal class OnvifArchiveStreamProvider : ArchiveStreamBase
{
    private const string RtspPrefix = "rtsp://";

    /// <summary>
    /// An ISO 8601 duration of one minute. It is passed as the last argument of both FindRecordings
    /// and FindEvents.
    /// </summary>
    private const string FindRecordingsStopPointStep = "PT1M";

    // Время ожидания результатов от одного вызова метода GetRecordingSearchResults.
    private const string RecordingSearchWaitTimeout = "PT30S";

    // Считаем, что сейчас по любому объекту должно быть доступно 1000 записей.
    // Если это условие не выполняется, то надо менять алгоритм поиска.
    private const int MaxRecordings = 1000;

    /// <summary>
    /// The page size: the most entries that one GetRecordingSearchResults or GetEventSearchResults
    /// call may return.
    /// </summary>
    private const int MaxEntriesReturned = 200;

    private const int MinRecordingDurationInMinutes = 1;

    /// <summary>
    /// Default-constructed scope and filter, shared by every search call.
    /// </summary>
    private static readonly SearchScope EverywhereScope = new SearchScope();
    private static readonly EventFilter EventFilter = new EventFilter();

    /// <summary>
    /// Replay URIs are requested for RTP unicast over RTSP.
    /// </summary>
    private static readonly StreamSetup StreamSetup = new StreamSetup
                                                          {
                                                              Stream = StreamType.RTPUnicast,
                                                              Transport = new Transport
                                                                              {
                                                                                  Protocol =
                                                                                      TransportProtocol.RTSP
                                                                              }
                                                          };


    private readonly ExternalNetworkPortInfo _externaRtspPort;
    private SearchPortClient _searchPort;
    private ReplayPortClient _replayPort;

    public OnvifArchiveStreamProvider(ConnectionParameters conParams, SubStreamParameters[] subStreamParameters)
        : base(conParams, subStreamParameters, false, true)
    {
        // 554 is the standard RTSP port and is used here as the storage key.
        _externaRtspPort = conParams.ExternalNetworkPortStorage[554];
    }

    public void InitializeClients()
    {
        // The base URI is prepared before either client is created.
        PrepareBaseUriForEventServices();
        _searchPort = OnvifClientFactory.GetRecordingSearchServiceClient();

        _replayPort = OnvifClientFactory.GetReplayServiceClient();
    }

    public List<ArchiveFragmentWithMediaPathAndPort> GetArchives(DateTime fromTime, DateTime toTime)
    {
        // Recordings are fetched even when the event path succeeds. Their latest time bounds the
        // last fragment if it is still open.
        List<RecordingInformation> recordings = GetRecordings();
        // With no recordings, toTime is used as the stop point.
        DateTime eventsStopPoint = GetLatestRecordingTime(recordings, toTime);

        List<ArchiveFragmentWithMediaPathAndPort> archives;

        if (TryToFormateArchivesUsingEvents(fromTime, toTime, eventsStopPoint, out archives))
            return archives;

        archives = GetArchivesUsingRecordingTokens(fromTime, toTime, recordings);
        return archives;
    }

    private bool TryToFormateArchivesUsingEvents(DateTime fromTime, DateTime toTime, DateTime eventsStopPoint,
                                                 out List<ArchiveFragmentWithMediaPathAndPort> archives)
    {
        var events = GetRecordingMethodAndTimeEvents(fromTime, toTime);

        archives = null;
        if (events.Count == 0)
            return false;

        archives = FormArchivesUsingEvents(events, fromTime, eventsStopPoint);
        return true;
    }

    /// <summary>
    /// Получает список активных видеозаписей.
    /// </summary>
    /// <returns>Список активных видеозаписей.</returns>
    private List<RecordingInformation> GetRecordings()
    {
        // The returned token names the search session for the paged result calls below.
        string searchToken = _searchPort.FindRecordings(EverywhereScope, MaxRecordings, FindRecordingsStopPointStep);

        // Список, в который мы будем собирать результаты от всех запросов.
        var recordings = new List<RecordingInformation>();

        FindRecordingResultList findRecordingResultList;
        // Keeps fetching pages until the state is Completed or Unknown. A page with no entries is
        // skipped.
        do
        {
            findRecordingResultList = _searchPort.GetRecordingSearchResults(
                searchToken,
                MinRecordingDurationInMinutes,
                MaxEntriesReturned,
                RecordingSearchWaitTimeout);

            if (findRecordingResultList.RecordingInformation != null)
            {
                recordings.AddRange(findRecordingResultList.RecordingInformation);
            }
        } while (findRecordingResultList.SearchState != SearchState.Completed &&
                 findRecordingResultList.SearchState != SearchState.Unknown);

        return recordings;
    }

    private static DateTime GetLatestRecordingTime(IList<RecordingInformation> recordings, DateTime defaultValue)
    {
        if (recordings.Count == 0)
            return defaultValue;

        var latestRecordingTime = recordings.Max(ri => ri.LatestRecording);

        return latestRecordingTime;
    }

    private List<ArchiveFragmentWithMediaPathAndPort> GetArchivesUsingRecordingTokens(DateTime fromTime, DateTime toTime,
                                                                              ICollection<RecordingInformation> recordings)
    {
        var archives = new List<ArchiveFragmentWithMediaPathAndPort>(recordings.Count);

        foreach (RecordingInformation recording in recordings)
        {
            DateTime archiveFromTime;
            DateTime archiveToTime;
            // When earliest equals latest, the recording's span is taken as unknown and the
            // requested range is used. For example, 10:00/10:00 becomes fromTime..toTime.
            if (recording.EarliestRecording != recording.LatestRecording)
            {
                archiveFromTime = recording.EarliestRecording;
                archiveToTime = recording.LatestRecording;
            }
            else
            {
                archiveFromTime = fromTime;
                archiveToTime = toTime;
            }

            // Only recordings entirely outside the range are skipped. Overlapping ones keep their
            // own bounds: a recording from 08:00 to 12:00, requested for 10:00–11:00, gives a
            // fragment from 08:00 to 12:00.
            if (archiveFromTime > toTime || archiveToTime < fromTime)
                continue;

            ArchiveFragmentWithMediaPathAndPort archive = GetArchive(archiveFromTime, archiveToTime, recording.RecordingToken);
            archives.Add(archive);
        }

        return archives;
    }

    private List<FindEventResult> GetRecordingMethodAndTimeEvents(DateTime fromTime, DateTime toTime)
    {
        var findEventResult = new List<FindEventResult>();

        // The true argument is ONVIF's IncludeStartState, so the state in force at fromTime is
        // also reported as an event.
        string searchToken = _searchPort.FindEvents(fromTime, toTime, EverywhereScope, EventFilter,
                                                    true, MaxRecordings, FindRecordingsStopPointStep);

        FindEventResultList findEventsResultList;
        do
        {
            findEventsResultList = _searchPort.GetEventSearchResults(
                searchToken, 
                MinRecordingDurationInMinutes,
                MaxEntriesReturned, 
                RecordingSearchWaitTimeout);

            if (findEventsResultList.Result != null)
            {
                findEventResult.AddRange(findEventsResultList.Result);
            }
        } while (findEventsResultList.SearchState != SearchState.Completed && 
                 findEventsResultList.SearchState != SearchState.Unknown);

        // В лог поступают события, которые могут нам помешать. Надо отбросить.
        var onlyMethodAndTimeEvents = findEventResult
            .Where(ev =>
                    {
                        // Keeps only events whose first SimpleItem under Data is named
                        // "IsRecording". Sorting them by time afterwards is what lets
                        // FormArchivesUsingEvents pair them by position.
                        XmlElement firstChildNode = GetFirstChildWithRecordingState(ev);
                        string itemName = firstChildNode?.Attributes["Name"]?.Value;
                        return itemName != null && itemName.Equals("IsRecording");
                    })
                .OrderBy(ev => ev.Time)
                .ToList();

        return onlyMethodAndTimeEvents;
    }

    /// <summary>
    /// Events are treated as alternating start/stop pairs. With no events the result is empty.
    /// </summary>
    private List<ArchiveFragmentWithMediaPathAndPort> FormArchivesUsingEvents(IList<FindEventResult> events,
        DateTime lowerBoundOfFormation, DateTime upperBoundOfFormation)
    {
        var archives = new List<ArchiveFragmentWithMediaPathAndPort>();

        if (events.Count == 0) 
            return archives;

        int firstIndex;
        // When the first event is not a start, recording was already running at the lower bound. A
        // fragment from the lower bound to that event is added, and pairing begins at index 1.
        if (IsRecordingStarted(events[0]))
        {
            firstIndex = 0;
        }
        else
        {
            firstIndex = 1;
            ArchiveFragmentWithMediaPathAndPort archive = GetArchive(lowerBoundOfFormation, 
                events[0].Time, events[0].RecordingToken);
            archives.Add(archive);
        }

        // Pairs by position: events[i] opens a fragment and events[i+1] closes it; only the first
        // event's Value is checked. For example, with events stop 10:05, start 10:20, stop 10:40,
        // start 11:00, bounds 10:00 and 12:00 give 10:00–10:05, 10:20–10:40 and 11:00–12:00.
        for (int i = firstIndex; i < events.Count; i += 2)
        {
            // The fragment uses the recording token of its opening event.
            string trackToken = events[i].RecordingToken;
            DateTime fromTime = events[i].Time;
            DateTime toTime = (i + 1 < events.Count) ? events[i + 1].Time : upperBoundOfFormation;

            ArchiveFragmentWithMediaPathAndPort archive = GetArchive(fromTime, toTime, trackToken);
            archives.Add(archive);
        }

        return archives;
    }

    private ArchiveFragmentWithMediaPathAndPort GetArchive(DateTime startTime, DateTime endTime, string recordingToken)
    {
        string replayAddress = _replayPort.GetReplayUri(StreamSetup, recordingToken);

        // With the scheme removed, AddressResolver gets host, port and path.
        if (replayAddress.StartsWith(RtspPrefix))
            replayAddress = replayAddress.Substring(RtspPrefix.Length);

        string mediaPath = AddressResolver.GetAddressPart(replayAddress, AddressPart.PathAndQuery, String.Empty);

        int port;
        // An externally defined port overrides the URI. Otherwise the port comes from the URI, or
        // 554 when it is missing or not numeric.
        if (_externaRtspPort.IsExternallyDefined)
        {
            port = _externaRtspPort.PortValue;
        }
        else
        {
            string portString = AddressResolver.GetAddressPart(replayAddress, AddressPart.Port, String.Empty);
            if (!Int32.TryParse(portString, out port))
            {
                port = 554;
            }
        }

        var archive = new ArchiveFragmentWithMediaPathAndPort(startTime, endTime, mediaPath, port);
        return archive;
    }

    static bool IsRecordingStarted(FindEventResult findEventResult)
    {
        XmlElement firstChildNode = GetFirstChildWithRecordingState(findEventResult);
        string attrValue = firstChildNode?.Attributes["Value"]?.Value;
        // The comparison is exact and case-sensitive, so "True" or a missing Value counts as not
        // started.
        return attrValue != null && attrValue.Equals("true");

    }

    private static XmlElement GetFirstChildWithRecordingState(FindEventResult findEventResult)
    {
        // The XmlElement indexer returns the first child element with that name, or null. The
        // null-conditional operators make any missing level yield null.
        XmlElement simpleItem = findEventResult.Event?.Message["tt:Data"]?["tt:SimpleItem"];
        return simpleItem;
    }
}
