using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

namespace PlateRecognition.Client.Report
{
    /// <summary>Reads every event of one type of a period from the archive, page by page, once per query option set.</summary>
    internal static class DbEventFinder
    {
        private const int PageSize = 1000;

        public static List<RawEvent> GetAllEventsInTimePeriod(IArchiveEventsReader reader, SelectedItemsStrict<Guid> channels,
            Guid eventTypeId, List<RawQueryOptions> queryOptions, DateTime beginUtc, DateTime endUtc)
        {
            var result = new List<RawEvent>();
            foreach (var options in queryOptions)
            {
                for (var offset = 0; ; offset += PageSize)
                {
                    var searchParams = new SpecialEventsSearchParams(channels, eventTypeId, SelectedItems<EventCategories>.CreateAll(),
                        beginUtc, endUtc, true, offset, PageSize, null, options);
                    var events = reader.FindSpecialEvents(searchParams).Events;
                    result.AddRange(events.Select(e => e.RawEvent).Where(e => e != null));
                    if (events.Length < PageSize)
                        break;
                }
            }

            return result.OrderBy(e => e.EventTime).ToList();
        }
    }
}
