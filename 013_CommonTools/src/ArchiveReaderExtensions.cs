/*
 * Lets callers await the archive reader's searches. The special-event and nearest-frame searches
 * are blocking calls, so each is wrapped in a task created with LongRunning and then started
 * explicitly. FindPrevArchiveFrameAsync builds on the nearest-frame search and turns a miss into
 * an empty frame instead of null.
 */
using System;
using System.Threading.Tasks;
using Gardalor.Archiving;

// ReSharper disable once CheckNamespace
public static class ArchiveReaderExtensions
{
    public static async Task<FindSpecialEventsResult> FindSpecialEventsAsync(this IArchiveEventsReader eventArchive,
        SpecialEventsSearchParams paramsForSearch)
    {
        // LongRunning asks the scheduler for a dedicated thread, so a slow blocking search does
        // not tie up a pool thread.
        var task = new Task<FindSpecialEventsResult>(
            () => eventArchive.FindSpecialEvents(paramsForSearch)
            , TaskCreationOptions.LongRunning);
        // A task made with its constructor stays unstarted, and awaiting it would never complete
        // without this Start call.
        task.Start();
        return await task;
    }
    
    
    public static async Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(this IArchiveEventsReader eventArchive,
        UnifiedLogEventsSearchParams paramsForSearch)
    {
        return await eventArchive
            .FindUnifiedLogEventsAsync(paramsForSearch);

    }
    
    public static async Task<ArchiveFoundVideoFrame> FindVideoFrameNearestAsync(this IArchiveEventsReader eventArchive,
        Guid channelId,DateTime dateTime, FrameSearchDirection archiveFrameSearchDirection = default)
    {
        var task = new Task<ArchiveFoundVideoFrame>(() =>
        {
            // The out values are used only when the search returns true; a false result makes the
            // task yield null.
            if (eventArchive.FindVideoFrameNearest(channelId, dateTime, out var width, out var height,
                out var actualBitrateKbps, out var actualFramerate, out var jpegData, out var actualDateTime,
                archiveFrameSearchDirection))
            {
                return new ArchiveFoundVideoFrame(width, height, actualBitrateKbps, actualFramerate, jpegData,
                    actualDateTime);
            }

            return null;
        }, TaskCreationOptions.LongRunning);
        task.Start();
        return await task;
    }

    /// <summary>
    /// The frame found in the given direction from the moment; where the archive holds none, a frame with no time (its
    /// callers read FrameTime to tell a match from none).
    /// </summary>
    public static async Task<ArchiveFoundVideoFrame> FindPrevArchiveFrameAsync(this IArchiveEventsReader eventArchive,
        Guid channelId, DateTime dateTime, FrameSearchDirection archiveFrameSearchDirection)
    {
        // On a miss, the fallback frame has zero size, zero bitrate and framerate, null data and a
        // null time.
        return await eventArchive.FindVideoFrameNearestAsync(channelId, dateTime, archiveFrameSearchDirection)
            ?? new ArchiveFoundVideoFrame(0, 0, 0, 0, null, null);
    }
}
