/*
 * Pulls the first people-counting event out of an archive search result and exposes that event
 * type's GUID.
 */
using System;
using System.Linq;

using Gardalor;
using Gardalor.PluginGUI;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;

using Alrelin.ZalraRo;

internal static class PeopleCountingResultHelper
{
    public static PeopleCountingEvent GetCorrectResult(FindSpecialEventsResult raceR)
    {
        PeopleCountingEvent res = null;

        bool hasEvents = raceR != null && raceR.Events != null && raceR.Events.Count() != 0;
        if (hasEvents)
        {
            IArchiveEvent archiveEvent = raceR.Events[0];
            // The first event's raw payload is cast directly, so a result whose first event is of
            // another type throws InvalidCastException. A null result or an empty result returns
            // null.
            res = (PeopleCountingEvent)archiveEvent.RawEvent;
        }

        return res;
    }

    public static readonly Guid PeopleCountingEventType = typeof(PeopleCountingEvent).GUID;
}
