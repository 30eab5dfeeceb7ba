/*
 * Builds the list of video fragments for one channel over a time range. It combines fragments held
 * in the archive statistics cache with fragments a media reader finds in the archive. Cached
 * entries come first, then one VideoFragment per record fragment, linked by its UTC bounds. Any
 * failure except running out of memory is logged and returns null.
 */
using System;
using System.Collections.Generic;

using Gardalor.Archiving;
using Gardalor.NewArchive;

internal class ArchiveFragmentsProvider
{
    public static VideoFragment[] GetFragments(Guid channelId, DateTime from, DateTime to, int count, ArchiveTypes archiveType = ArchiveTypes.MotionVideo)
    {
        try
        {
            ArchiveStatistics statistics = GatewayLocatorFactory.GetArchiveStatistics();
            VideoFragment[] cachedFragments;
            DateTime searchEnd = to;
            // Clamps the cache search to the archive's last frame; a `to` past that frame is cut
            // back to it.
            if (searchEnd > ((IArchiveBounds)statistics).GetLastFrameTime())
            {
                searchEnd = ((IArchiveBounds)statistics).GetLastFrameTime();
            }

            int cachedCount = statistics.GetFragmentsCache().TryGetFragments(channelId, from, searchEnd, count, out cachedFragments);
            // A count of zero or less, a null array or a length that disagrees with the count
            // drops the cached part entirely. This lets the copy loop index cachedFragments up to
            // cachedCount without further checks.
            if (cachedCount <= 0 || cachedFragments == null || cachedFragments.Length != cachedCount)
            {
                cachedCount = 0;
                cachedFragments = null;
            }
            using (IMediaReader<MediaSourceKey> reader = statistics.CreateReader(new MediaSourceKey(archiveType, MediaTypes.Video, channelId)))
            {
                List<RecordFragment> recordFragments = reader.FindFragments(from, to);
                // Sized exactly: 3 cached plus 5 record fragments give 8 slots, and index
                // continues from 3 into the foreach.
                VideoFragment[] result = new VideoFragment[recordFragments.Count + cachedCount];
                int index = 0;
                if (cachedCount > 0 && cachedFragments != null)
                {
                    for (; index < cachedCount; index++)
                    {
                        result[index] = cachedFragments[index];
                    }
                }
                foreach (var fragment in recordFragments)
                {
                    result[index] = new VideoFragment(channelId, new FrameLink(channelId, fragment.FromTimeUtc, null), new FrameLink(channelId, fragment.ToTimeUtc, null), fragment.FragmentType);
                    index++;
                }
                return result;
            }
        }
        catch (OutOfMemoryException)
        {
            // OutOfMemoryException is rethrown rather than logged and turned into a null result.
            throw;
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Error getting fragments from archive");
        }
        // Null marks a logged failure; an empty range gives an empty array instead.
        return null;
    }
}
