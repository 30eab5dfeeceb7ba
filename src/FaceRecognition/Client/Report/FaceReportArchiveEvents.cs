/*
 * Holds the result of one archive index search for a report: the raw events found, and a filtered
 * list that pairs each kept event with its face record. The longer constructor also records
 * whether index events remain unread and the UTC bounds of the last searched interval. The shorter
 * one leaves the flag false and both bounds at DateTime's default value.
 */
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Common;

namespace FaceRecognition.Client.Report
{
	/// <summary>
    /// Класс, хранящий найденные в индексе события от одного плагина на все камеры за весь период отчета (список найденных событий).
    /// </summary>
    internal class FaceReportArchiveEvents
    {
        public FaceReportArchiveEvents(List<IArchiveEvent> eventsList, List<Tuple<IArchiveEvent, FaceRecord>> eventsFilteredList)
        {
            EventsList = eventsList;
            EventsFilteredList = eventsFilteredList;
            AreIndexSearchEventsLeft = false;
        }
        public FaceReportArchiveEvents(List<IArchiveEvent> eventsList, List<Tuple<IArchiveEvent, FaceRecord>> eventsFilteredList, 
                bool areIndexSearchEventsLeft, DateTime lastIntervalStartUtc, DateTime lastIntervalEndUtc):
            this(eventsList, eventsFilteredList)
        {
            // Overrides the false value set by the chained constructor.
            AreIndexSearchEventsLeft = areIndexSearchEventsLeft;
            LastIntervalStartUtc = lastIntervalStartUtc;
            LastIntervalEndUtc = lastIntervalEndUtc;
        }
        
        public List<IArchiveEvent> EventsList {get;}
        public List<Tuple<IArchiveEvent, FaceRecord>> EventsFilteredList {get;}
        public bool AreIndexSearchEventsLeft {get;}
        public DateTime LastIntervalStartUtc { get; }
        public DateTime LastIntervalEndUtc { get; }
    }
}
