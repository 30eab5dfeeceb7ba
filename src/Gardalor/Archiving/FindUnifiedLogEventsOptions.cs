using System;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Archiving
{
    /// <summary>
    /// A search of the event log of one archive database part: the selected channels, categories, event types and
    /// initiators, the time range and direction, the rows to skip and to return, a comment filter and the archive.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class FindUnifiedLogEventsOptions
    {
        public FindUnifiedLogEventsOptions(SelectedItemsStrict<Guid> selectedChannels,
            SelectedItemsStrict<EventCategories> selectedCategories, SelectedItemsStrict<Guid> selectedEventTypes,
            DateTime? startTime, DateTime? finishTime, SelectedItemsStrict<EventInitiatorTypes> selectedInitiatorTypes,
            SelectedItemsStrict<Guid> selectedInitiators, bool isSearchFromBegin, int offset, int limit, string comment,
            ArchiveTypes archiveType, ComparisonType typeAndCategoryComparisonType = ComparisonType.AND)
        {
            TypeAndCategoryComparisonType = typeAndCategoryComparisonType;
            SelectedChannels = selectedChannels;
            SelectedCategories = selectedCategories;
            SelectedEventTypes = selectedEventTypes;
            StartTime = startTime;
            FinishTime = finishTime;
            SelectedInitiatorTypes = selectedInitiatorTypes;
            SelectedInitiators = selectedInitiators;
            IsSearchFromBegin = isSearchFromBegin;
            Offset = offset;
            Limit = limit;
            Comment = comment;
            ArchiveType = archiveType;
        }

        /// <summary>OR: an event of a selected category or of a selected type is found; AND: it must be both.</summary>
        public ComparisonType TypeAndCategoryComparisonType { get; private set; }
        public SelectedItemsStrict<Guid> SelectedChannels { get; private set; }
        public SelectedItemsStrict<EventCategories> SelectedCategories { get; private set; }
        public SelectedItemsStrict<Guid> SelectedEventTypes { get; private set; }
        public DateTime? StartTime { get; private set; }
        public DateTime? FinishTime { get; private set; }
        public SelectedItemsStrict<EventInitiatorTypes> SelectedInitiatorTypes { get; private set; }
        public SelectedItemsStrict<Guid> SelectedInitiators { get; private set; }
        public bool IsSearchFromBegin { get; private set; }
        public int Offset { get; private set; }
        public int Limit { get; private set; }
        public string Comment { get; private set; }
        public ArchiveTypes ArchiveType { get; private set; }
    }
}
