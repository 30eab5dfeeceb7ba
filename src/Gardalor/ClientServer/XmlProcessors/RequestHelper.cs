using System;
using System.Collections.Generic;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;

namespace Gardalor.ClientServer.XmlProcessors
{
    /// <summary>What the XML queries read from the archives' events.</summary>
    internal static class RequestHelper
    {
        /// <summary>
        /// The channel's people counter at a time: its last reading archived up to then (as the people counting
        /// reports read it: one event from the end); null when there is none.
        /// </summary>
        public static PeopleCountingEvent GetPeopleCounters(IArchiveEventsReader archiveEventsReader, Guid channelId, DateTime time)
        {
            var searchParams = new SpecialEventsSearchParams(SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { channelId }),
                typeof(PeopleCountingEvent).GUID, null, DateTime.MinValue, time, false, 0, 1, null, null);
            var result = archiveEventsReader.FindSpecialEvents(searchParams);
            return result != null && result.Events.Length > 0 ? result.Events[0].RawEvent as PeopleCountingEvent : null;
        }
    }
}
