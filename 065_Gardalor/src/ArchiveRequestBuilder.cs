/*
 * Builds per-interval archive requests from one original request and rewrites received frames for
 * the caller's channel. GetNextRequestParams copies the original settings but targets the given
 * interval's archive id and time, ClampToRange keeps a time within an interval, and PrepareFrame
 * retags a cloned frame with the request's ChannelId.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Archiving;

internal class ArchiveRequestBuilder
{
    private readonly ArchiveFramesReceiverParams requestParams;

    public ArchiveRequestBuilder(ArchiveFramesReceiverParams requestParams)
    {
        this.requestParams = requestParams;
    }

    public ArchiveFramesReceiverParams GetNextRequestParams(ArchiveInterval curStamp, DateTime nextTimestamp)
    {
        // Both links carry only the timestamp, with an empty source id and no physical link, while
        // the archive id comes from the interval.
        FrameLink emptyFragment = new FrameLink(Guid.Empty, nextTimestamp, null);
        FrameLink emptyLink = new FrameLink(Guid.Empty, nextTimestamp, null);

        Gardalor.NewArchive.SearchTypes searchType;

        // The search type depends on exact equality with an interval edge. A time equal to the
        // start gives SearchMinUtc, one equal to the end gives SearchMaxUtc, and any other time
        // gives SearchUtc, so clamped or edge-entered times always get an edge type.
        if (nextTimestamp == curStamp.GetMinTimeUtc())
        {
            searchType = Gardalor.NewArchive.SearchTypes.SearchMinUtc;
        }
        else if (nextTimestamp == curStamp.GetMaxTimeUtc())
        {
            searchType = Gardalor.NewArchive.SearchTypes.SearchMaxUtc;
        }
        else
        {
            searchType = Gardalor.NewArchive.SearchTypes.SearchUtc;
        }

        var result = new ArchiveFramesReceiverParams(
            requestParams.GroupId,
            curStamp.GetArchiveId(),
            emptyFragment,
            emptyLink,
            requestParams.SessionId,
            requestParams.IsForward,
            requestParams.Speed,
            requestParams.CanSkipFrames,
            requestParams.ForceOnlyI,
            requestParams.ForceOnlyIfromDb,
            requestParams.OneVideoFrameOnly,
            searchType,
            requestParams.DisableOldArchive
            );

        return result;
    }

    public DateTime ClampToRange(ArchiveInterval stamp, DateTime time)
    {
        if (time < stamp.GetMinTimeUtc()) return stamp.GetMinTimeUtc();
        if (time > stamp.GetMaxTimeUtc()) return stamp.GetMaxTimeUtc();
        return time;
    }

    public ArchiveFramesMessage PrepareFrame(ArchiveFramesMessage wrappedFrame)
    {
        if (wrappedFrame == null)
            throw new ArgumentNullException("frameWithReqIdEx");

        // All changes below are made on the object returned by Clone. Both the stamp's source id
        // and the new FrameRef take the original request's ChannelId.
        var result = wrappedFrame.Clone();

        if (result.veryFirstVideoStamp != null)
        {
            result.veryFirstVideoStamp.srcid = requestParams.ChannelId;
        }

        if (result.frame != null)
        {
            FrameRef frameRef = new FrameRef(result.frame.FrameWithDepends, requestParams.ChannelId);
            result.frame = frameRef;
        }

        return result;
    }
}
