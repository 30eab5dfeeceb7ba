using System;
using System.Collections.Generic;

namespace GUISDK
{
    /// <summary>How an archive request of a scrollable list (ScrollableListView) ended, or where it stands.</summary>
    public enum StatusOfArchiveRequest
    {
        InProcess,
        HasItems,
        NoItems,
        RequestedObjectsAvailable,
        BeginOrEndOfArchive,
        EndOfRequest,
        Canceled
    }

    /// <summary>A row of a scrollable list over the archive: placed by its local time; a repeat of a shown row is dropped.</summary>
    public interface IScrollableListViewItem
    {
        DateTime DateTimeLocal { get; }

        bool Equals(IScrollableListViewItem item);
    }

    /// <summary>
    /// The archive pages of a scrollable list: asked for up to count items before maxTime (newest first) or after
    /// minTime (oldest first), it reports them through NewItemsFromArchive and ends each request with EndOfItems.
    /// </summary>
    public interface IScrollableListViewArchiveProvider
    {
        event Action<List<IScrollableListViewItem>> NewItemsFromArchive;

        event Action<StatusOfArchiveRequest> EndOfItems;

        void GetArchiveItemsSortByDesc(DateTime? maxTime, int count);

        void GetArchiveItemsSortByAsc(DateTime? minTime, int count);
    }
}
