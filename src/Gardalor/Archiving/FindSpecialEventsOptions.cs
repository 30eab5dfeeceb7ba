using System;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Archiving
{
    /// <summary>
    /// A search of the events of one event type in one archive database part: the selected channels and
    /// categories, the time range and direction, the rows to skip and to return, a comment filter, the archive and
    /// extra query conditions.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class FindSpecialEventsOptions
    {
        public FindSpecialEventsOptions(SelectedItemsStrict<Guid> selectedChannels, Guid selectedEventTypeId,
            SelectedItemsStrict<EventCategories> selectedCategories, DateTime? startTime, DateTime? finishTime,
            bool isSearchFromBegin, int offset, int limit, string comment, ArchiveTypes archiveType,
            RawQueryOptions queryOptions, bool needOptionalFields = true, SelectedItemsStrict<Guid> selectedEventTypeIds = null)
        {
            NeedOptionalFields = needOptionalFields;
            SelectedEventTypeIds = selectedEventTypeIds;
            SelectedChannels = selectedChannels;
            SelectedEventTypeId = selectedEventTypeId;
            SelectedCategories = selectedCategories;
            StartTime = startTime;
            FinishTime = finishTime;
            IsSearchFromBegin = isSearchFromBegin;
            Offset = offset;
            Limit = limit;
            Comment = comment;
            ArchiveType = archiveType;
            QueryOptions = queryOptions;
        }

        public SelectedItemsStrict<Guid> SelectedChannels { get; private set; }
        public Guid SelectedEventTypeId { get; private set; }
        public SelectedItemsStrict<EventCategories> SelectedCategories { get; private set; }
        public DateTime? StartTime { get; private set; }
        public DateTime? FinishTime { get; private set; }
        public bool IsSearchFromBegin { get; private set; }
        public int Offset { get; private set; }
        public int Limit { get; private set; }
        public string Comment { get; private set; }
        public ArchiveTypes ArchiveType { get; private set; }
        public RawQueryOptions QueryOptions { get; private set; }
        /// <summary>Whether the type's own fields are read (false: only the columns all event tables share).</summary>
        public bool NeedOptionalFields { get; private set; }
        /// <summary>The event types searched one after another (ArchiveQueryService); null: SelectedEventTypeId alone.</summary>
        public SelectedItemsStrict<Guid> SelectedEventTypeIds { get; private set; }
    }
}
