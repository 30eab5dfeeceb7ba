/*
 * Takes the first people counting event from an archive search result and exposes the GUID of that
 * event type.
 */
using System;
using System.Linq;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using Gardalor.SDK.Archiving;

static class PeopleCountingResultHelper
{
	public static PeopleCountingEvent GetCorrectResult(FindSpecialEventsResult raceR)
	{
		PeopleCountingEvent result = null;
		// A null result, a null event list or an empty list all make the method return null.
		Boolean hasEvents = raceR != null && raceR.Events != null && raceR.Events.Count() != 0;
		if (hasEvents)
		{
			IArchiveEvent archiveEvent = raceR.Events[0];
			// Only the first event is used; the direct cast throws if its raw event is not a
			// PeopleCountingEvent.
			result = (PeopleCountingEvent)archiveEvent.RawEvent;
		}
		return result;
	}

	public static readonly Guid PeopleCountingEventGuid = typeof(PeopleCountingEvent).GUID;
}
