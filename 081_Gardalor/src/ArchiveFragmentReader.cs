/*
 * Builds one array of video fragments for a channel and time range from two sources: fragments
 * reported by the gateway's server connector, then fragments found by a media reader for the
 * chosen archive type. Server fragments fill the start of the array and reader fragments follow,
 * so 3 server and 2 reader fragments give a 5-element array with reader entries at indexes 3 and
 * 4. Any failure other than OutOfMemoryException is logged and yields null.
 */
using System;
using System.Linq;
using Gardalor.Archiving;
using Gardalor.FragmentArchive;
using Gardalor.NewArchive;

class ArchiveFragmentReader
{
    public static VideoFragment[] GetArchiveFragments(Guid channelId, DateTime startTime, DateTime endTime, int splitter, ArchiveTypes type = ArchiveTypes.Main)
    {
        try
        {
            var wrapper = GatewayResolverFactory.GetInstance();
            VideoFragment[] fromServer;
            var toTimeUtc = endTime;
            // The server query's end is clamped to the server's current UTC time, so the connector
            // is not asked about the future.
            if (toTimeUtc > ((IArchiveRange)wrapper).GetServerUtcTime())
            {
                toTimeUtc = ((IArchiveRange)wrapper).GetServerUtcTime();
            }
            var foundFromServer = wrapper.GetConnector().GetFragments(channelId, startTime, toTimeUtc, splitter, out fromServer);
            // A non-positive count or a count that disagrees with the returned array counts as no
            // server fragments, which keeps the array sizing below consistent.
            if (foundFromServer <= 0 || fromServer == null || fromServer.Length != foundFromServer)
            {
                foundFromServer = 0;
                fromServer = null;
            }
            using (var reader = wrapper.GetMediaReader(new MediaRequest(type, MediaTypes.Video, channelId)))
            {
                // The reader uses the unclamped endTime.
                var fragments = reader.FindFragments(startTime, endTime);
                var resultFragments = new VideoFragment[fragments.Count + foundFromServer];
                int index = 0;
                if (foundFromServer > 0 && fromServer != null)
                {
                    for (; index < foundFromServer; index++)
                    {
                        resultFragments[index] = fromServer[index];
                    }
                }
                foreach (var fragment in fragments)
                {
                    // Reader fragments are rebuilt as VideoFragment values from their UTC bounds
                    // and type.
                    resultFragments[index] = new VideoFragment(channelId, new FrameLink(channelId, fragment.FromTimeUtc, null), new FrameLink(channelId, fragment.ToTimeUtc, null), fragment.FragmentType);
                    index++;
                }
                return resultFragments;
            }
        }
        catch (OutOfMemoryException)
        {
            throw;
        }
        catch (Exception ex)
        {
            LoggerFactory.WriteError(ex, "Error getting fragments from archive");
        }

        return null;
    }
}
