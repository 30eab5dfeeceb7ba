/*
 * Builds the list of video fragments the client sees for one channel and time range, using the
 * archive utility that ServerContext returns. GetArchiveFragments asks the error-fragment source
 * for up to maxFragments error fragments and asks a media reader for recorded fragments. It
 * returns one array with the error fragments first and the recorded ones after them. Any failure
 * other than running out of memory is logged and yields null. EnumerateArchiveFragments maps the
 * main archive's date-time intervals to fragments that carry no fragment type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;
using Gardalor.NewArchive;

internal class ArchiveFragmentLoader
{
    /**
     * Retrieving record fragments for the Client
     */
    public static VideoFragment[] GetArchiveFragments(Guid id, DateTime fromTime, DateTime toTime, int maxFragments, ArchiveTypes archiveType = ArchiveTypes.MainArchive)
    {
        try
        {
            ArchiveReader arcUtil = ServerContext.GetArchiveUtility();
            // The end time is clamped to the archive space's maximum end timestamp. For example, a
            // request ending at 12:00 when that timestamp is 11:30 asks the error source only up
            // to 11:30.
            var adjToTime = toTime <= ((ArchiveLimits)arcUtil).GetSpaceMaxEndTimestampUtc() ? toTime : ((ArchiveLimits)arcUtil).GetSpaceMaxEndTimestampUtc();
            var errorFragmentsCount = arcUtil.GetErrorFragmentsSource().GetChannelErrorFragments(id, fromTime, adjToTime, maxFragments, out var errorFragments);
            // A non-positive count, a null array, or a length that disagrees with the count are
            // all treated as no error fragments, so the copy below can use errorFragmentsCount as
            // the array bound.
            if (errorFragmentsCount <= 0 || errorFragments == null || errorFragments.Length != errorFragmentsCount)
            {
                errorFragmentsCount = 0;
                errorFragments = null;
            }

            using (var reader = arcUtil.GetMediaReader(new MediaRequest(archiveType, Gardalor.NewArchive.MediaTypes.Video, id)))
            {
                List<RecordFragment> mediaFragments = reader.FindFragments(fromTime, toTime);

                // Sized for both sources: 3 error fragments plus 5 recorded ones gives 8 slots,
                // with errors at 0 to 2 and recorded fragments at 3 to 7.
                var fragments = new VideoFragment[mediaFragments.Count + errorFragmentsCount];
                var i = 0;
                if (errorFragmentsCount > 0 && errorFragments != null)
                {
                    for (; i < errorFragmentsCount; i++)
                    {
                        fragments[i] = errorFragments[i];
                    }
                }

                foreach (RecordFragment fragment in mediaFragments)
                {
                    // Recorded fragments keep their own fragment type, and each frame link holds
                    // only the channel and a time.
                    fragments[i] = new VideoFragment(id,
                        new FrameLink(id, fragment.FromTimeUtc, null),
                        new FrameLink(id, fragment.ToTimeUtc, null),
                        fragment.FragmentType);
                    i++;
                }

                return fragments;
            }
        }
        catch (OutOfMemoryException)
        {
            // Out-of-memory is rethrown rather than logged, so only other failures turn into a
            // null result.
            throw;
        }
        catch (Exception ex)
        {
            LoggerFactory.LogErrorWithMessage(ex, "Error getting fragments from archive");
        }

        return null;
    }

    public static IEnumerable<VideoFragment> EnumerateArchiveFragments(Guid channelId, DateTime fromTime, DateTime toTime)
    {
        ArchiveReader arcUtil = ServerContext.GetArchiveUtility();

        // Intervals always come from the main archive, with no archive type parameter as in
        // GetArchiveFragments.
        using (var reader = arcUtil.GetMediaReader(new MediaRequest(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channelId)))
            return reader.FindArchiveDateTimeIntervals(fromTime, toTime).Select(x =>
                new VideoFragment(channelId,
                    new FrameLink(channelId, x.StartArchiveDateTime),
                    new FrameLink(channelId, x.EndArchiveDateTime)));
    }
}
