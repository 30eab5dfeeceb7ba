/*
 * Reads archived frames of one stream in batches and returns them as FrameCursor objects, first
 * around a requested frame link and then onward in the chosen direction on later calls.
 * ArchiveFrameReader has two paths, picked by its isActive flag: one loads frames through the
 * read-frames methods of ArchiveAccess, the other opens a stream reader, a media stream and a
 * dependency stream on the first call and keeps reading from them. PositionFrameReader does the
 * same work through RawArchiveAccess by keeping an archive position and stepping from it.
 * ReaderSource carries whichever access object a reader needs. Both readers treat status
 * Initializing as the first call and never change status or batch themselves, so the caller must
 * update them between calls; when no frames are found, ReadFrames returns null.
 */
using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;


/// <summary>
/// The stream, start link, archive type and search type are fixed at construction; only status,
/// batch, requested frame type and the active flag can change afterwards through the setters.
/// </summary>
public class ArchiveFrameReader : IDisposable, ArchiveFrameReader2
{
    public ArchiveFrameReader(Gardalor.FrameTypes reqType, Guid streamId, Gardalor.Archiving.FrameLink targetFrame, bool isActive,
                              ArchiveTypes archiveType = ArchiveTypes.LiveStandard, SearchTypes searchType = default(SearchTypes))
    {

        requestedFrameType = reqType;
        streamid = streamId;
        requestedFrameLink = targetFrame;
        this.archiveType = archiveType;
        this.searchType = searchType;
        this.isActive = isActive;
        // Starting in Initializing makes the first ReadFrames call locate the requested frame
        // instead of continuing from a batch.
        SetStatus(ArchiveReadFramesStatus.Initializing);
    }

    /// <summary>
    /// ReadFrames only reads this; moving out of Initializing is left to the caller.
    /// </summary>
    private ArchiveReadFramesStatus status;
    public ArchiveReadFramesStatus GetStatus() { return status; }
    public void SetStatus(ArchiveReadFramesStatus value) { status = value; }

    /// <summary>
    /// The inactive path continues from this cursor's CurrentLink, so the caller must set it before
    /// any call made after initialization.
    /// </summary>
    private FrameCursor batch;
    public FrameCursor GetBatch() { return batch; }
    public void SetBatch(FrameCursor value) { batch = value; }

    private FrameTypes requestedFrameType;
    public FrameTypes GetFrameType() { return requestedFrameType; }
    public void SetFrameType(FrameTypes value) { requestedFrameType = value; }

    public bool GetIsActive() { return isActive; }
    public void SetIsActive(bool value) { isActive = value; }


    /// <summary>
    /// Chooses the ReadFrames path: false uses the read-frames methods, true uses the stream reader
    /// and dependency stream.
    /// </summary>
    private bool isActive;
    private readonly Guid streamid;
    private readonly Gardalor.Archiving.FrameLink requestedFrameLink;

    /// <summary>
    /// Created on the first active call, reused by later calls, and released in Dispose.
    /// </summary>
    IMediaReader<MediaRequest> reader;
    MediaStream stream;
    DependencyStream dependencyStream;
    readonly ArchiveTypes archiveType;
    readonly SearchTypes searchType;

    

    public FrameCursor ReadFrames(ReaderSource source, bool forwardNow, double tuplesCount, bool loadPreviousFrame, bool includeFrameDepends, int count)
    {

        ArchiveAccess archiveAccess = source.ArchiveSource;
        Gardalor.RealTimeFrameProviding.RawFrameWrapper[] rawFrames = null;
        FrameLink[] links = null;

        int loadedFramesCount = 0;

        // True when reading backward, when dependencies are wanted, or when a previous frame is
        // wanted with more than 2 tuples; forward with loadPreviousFrame and tuplesCount 3 gives
        // true, with tuplesCount 2 gives false.
        bool tryGardalor = !forwardNow || includeFrameDepends || (loadPreviousFrame && tuplesCount > 2);

        // Used only by the inactive LoadFrames call; forward with loadPreviousFrame needs
        // tuplesCount above 1, backward always sets it.
        bool needLoadPreviousFrame = !forwardNow || (loadPreviousFrame && tuplesCount > 1);

        // The division is done in double; tuplesCount 8 with a returned count of 4 gives
        // tuplesDiff 2.0 and tuplesToSkip 2000.
        int tuplesInvoke = Tuples2Nsinvokes(tuplesCount);
        double tuplesDiff = tuplesCount / tuplesInvoke;
        int tuplesToSkip = (int)(1000 * tuplesDiff);

        // The skip only survives when tuplesCount exceeds 1 and both tryGardalor and
        // loadPreviousFrame are set; it is used only as SkipTime on the active path.
        if (tuplesCount <= 1 || !tryGardalor || !loadPreviousFrame)
        {
            tuplesToSkip = 0;
        }

        if (!GetIsActive())
        {
            FrameLink link;
            if (GetStatus() == ArchiveReadFramesStatus.Initializing)
            {
                // Without a physical link nothing is loaded here, the count stays 0, and the check
                // below falls back to the previous reference frame.
                if (requestedFrameLink.physicLink != null)
                {
                    loadedFramesCount = archiveAccess.GetReadFramesMethods().LoadFramesWithDepends(requestedFrameLink,
                                                                                0, 1,
                                                                                forwardNow,
                                                                                null, null,
                                                                                tryGardalor,
                                                                                out loadedFramesCount,
                                                                                out rawFrames,
                                                                                out links);
                }

                // The direct load is accepted only if it returned a consistent non-empty set whose
                // last frame has the requested type and lies within one minute of the requested
                // time; a gap of 90 seconds gives 1.5 minutes and forces the fallback.
                if (loadedFramesCount <= 0 || rawFrames == null || links == null ||
                    rawFrames.Length != loadedFramesCount ||
                    rawFrames[loadedFramesCount - 1].FrameType != requestedFrameType ||
                    Math.Abs((requestedFrameLink.timestmp - rawFrames[loadedFramesCount - 1].TimeStamp).TotalMinutes) >= 1)
                {
                    // Falls back to the reference frame before the requested time; without one
                    // there is nothing to return.
                    link = archiveAccess.GetReadFramesMethods().RequestPREVRefFrame(streamid, requestedFrameLink.timestmp, null, requestedFrameType);
                    if (link == null)
                        return null;

                    loadedFramesCount = archiveAccess.GetReadFramesMethods().LoadFramesWithDepends(link,
                                                                                0, 1,
                                                                                forwardNow,
                                                                                null, null,
                                                                                tryGardalor,
                                                                                out loadedFramesCount,
                                                                                out rawFrames,
                                                                                out links);
                }
                else
                {
                    link = requestedFrameLink;
                }
            }
            else
            {
                // Later calls continue from the current link of the batch the caller stored,
                // asking for one frame on the left and count on the right.
                link = GetBatch().CurrentLink;
                loadedFramesCount = archiveAccess.GetReadFramesMethods().LoadFrames(link,
                                                                 1,                           //int leftFrames,
                                                                 count,                       //int rightFrames,
                                                                 forwardNow,                  //bool forwardNow,
                                                                 needLoadPreviousFrame,       //bool loadPrevFrames,
                                                                 tuplesCount,                 //double tuplCount,
                                                                 !forwardNow || tryGardalor,
                                                                                              // bool loadDependFrames,
                                                                 out rawFrames,
                                                                 out links);
            }

            // If nothing was loaded, a reference frame around the link in the reading direction is
            // tried once more.
            if (loadedFramesCount <= 0)
            {
                link = archiveAccess.GetReadFramesMethods().GetAroundRef(link, requestedFrameType, forwardNow, true);
                if (link != null)
                {
                    loadedFramesCount = archiveAccess.GetReadFramesMethods().LoadFramesWithDepends(link,
                                                                                0, 1,
                                                                                forwardNow,
                                                                                null, null,
                                                                                tryGardalor,
                                                                                out loadedFramesCount,
                                                                                out rawFrames,
                                                                                out links);

                }
            }

            if (loadedFramesCount <= 0)
                return null;

            // In backward reads both arrays are reversed together, so frames and links stay paired
            // and come out opposite to the loader's order.
            if (!forwardNow)
            {
                Array.Reverse(rawFrames);
                Array.Reverse(links);
            }

        }
        else
        {
            // JPEG maps to JPEG, Sound to Audio, and every other frame type to Video.
            Gardalor.NewArchive.MediaTypes mediaType =
                requestedFrameType == FrameTypes.FRAME_JPEG ?
                Gardalor.NewArchive.MediaTypes.JPEG : requestedFrameType == FrameTypes.Sound ? Gardalor.NewArchive.MediaTypes.Audio : Gardalor.NewArchive.MediaTypes.Video;


            var request = new MediaRequest(archiveType, mediaType, streamid);
            // The reader, stream and dependency stream are opened only here; later calls depend on
            // dependencyStream from this step.
            if (GetStatus() == ArchiveReadFramesStatus.Initializing)
            {
                reader = archiveAccess.CreateStreamReader(request);
                if (reader == null)
                    return null;

                stream = reader.CreateStream(requestedFrameLink.timestmp, searchType);

                dependencyStream = archiveAccess.CreateSyncStreamReader(stream, request);
                // The first read fetches a single frame, positioned at the requested time by the
                // search type.
                var result = dependencyStream.Read(new ReadParams { FramesCount = 1, ReadForvard = forwardNow, OnlyIFrames = tryGardalor, SkipTime = tuplesToSkip }, out var readStatus);
                if (readStatus == MediaStreamStatuses.OK)
                {
                    var first = result[0];

                    // Dependencies go first and the frame itself last: a frame with 3 dependencies
                    // fills 4 entries, with the chunk at index 3.
                    loadedFramesCount = first.Dependencies.Length + 1;
                    rawFrames = new RawFrameWrapper[loadedFramesCount];
                    links = new FrameLink[loadedFramesCount];

                    for (int i = 0; i < first.Dependencies.Length; i++)
                    {
                        rawFrames[i] = result[0].Dependencies[i];
                        links[i] = new FrameLink(streamid,
                                                 result[0].Dependencies[i].TimeStamp,
                                                 null);
                    }

                    rawFrames[loadedFramesCount - 1] = result[0].Chunk;
                    links[loadedFramesCount - 1] = new FrameLink(streamid,
                                                  result[0].Chunk.TimeStamp,
                                                  null);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Later reads fetch up to count frames with the same direction, I-frame flag and
                // skip; an empty result gives null.
                var result = dependencyStream.Read(new ReadParams
                {
                    FramesCount = count,
                    ReadForvard = forwardNow,
                    OnlyIFrames = tryGardalor,
                    SkipTime = tuplesToSkip
                }, out var readStatus);


                if (result.Length < 1)
                    return null;

                rawFrames = new RawFrameWrapper[result.Length];
                links = new FrameLink[result.Length];

                for (int i = 0; i < result.Length; i++)
                {
                    // On this path only each result's Chunk is kept; its dependencies are not
                    // added to the arrays.
                    rawFrames[i] = result[i].Chunk;
                    links[i] = new FrameLink(streamid,
                                             result[i].Chunk.TimeStamp,
                                             null);
                }
            }
        }
        // The cursor is told whether this batch came from the initializing call.
        return new FrameCursor(rawFrames, links, GetStatus() == ArchiveReadFramesStatus.Initializing);
    }
    /// <summary>
    /// Releases in the reverse of creation order; if one Dispose throws, the rest are skipped and
    /// the exception is logged, not rethrown.
    /// </summary>
    public void Dispose()
    {
        try
        {
            if (dependencyStream != null)
                dependencyStream.Dispose();
            if (stream != null)
                stream.Dispose();
            if (reader != null)
                reader.Dispose();
        }
        catch (Exception ex) { ErrorReporter.LogError(ex, "jufgngdfscdbsdsdhdfk"); }
    }

    /// <summary>
    /// Below 20 tuples the long iteration count is used, from 20 upward the short one.
    /// </summary>
    int Tuples2Nsinvokes(double tuplesCount)
    {
        double visor = 20.0;
        if (tuplesCount < visor)
            return StepSizeSource.GetLongTuplesInterationsCount();
        else
            return StepSizeSource.GetShortTuplesInterationsCount();
    }
}

/// <summary>
/// Holds one of two access kinds: each public constructor sets one and leaves the other null, and
/// the Has properties tell which is present.
/// </summary>
public class ReaderSource
{
    public ArchiveAccess ArchiveSource { get; private set; }

    public RawArchiveAccess RawSource { get; private set; }

    public bool HasArchiveSource { get { return ArchiveSource != null; } }

    public bool HasRawSource { get { return RawSource != null; } }

    public ReaderSource(ArchiveAccess archiveSource) : this(archiveSource, null)
    {
    }

    public ReaderSource(RawArchiveAccess rawSource) : this(null, rawSource)
    {
    }

    private ReaderSource(ArchiveAccess archiveSource, RawArchiveAccess rawSource)
    {
        ArchiveSource = archiveSource;
        RawSource = rawSource;
    }
}

/// <summary>
/// Always reads through the raw source, keeping the last archive position between calls instead of
/// a batch link.
/// </summary>
public class PositionFrameReader : IDisposable, ArchiveFrameReader2
{
    public PositionFrameReader(Gardalor.FrameTypes reqType, Guid streamId, Gardalor.Archiving.FrameLink targetFrame, SearchTypes searchType = default(SearchTypes))
    {
        requestedFrameType = reqType;
        streamid = streamId;
        requestedFrameLink = targetFrame;
        this.searchType = searchType;
        SetStatus(ArchiveReadFramesStatus.Initializing);
    }

    private ArchiveReadFramesStatus status;
    public ArchiveReadFramesStatus GetStatus() { return status; }
    public void SetStatus(ArchiveReadFramesStatus value) { status = value; }

    private FrameCursor batch;
    public FrameCursor GetBatch() { return batch; }
    public void SetBatch(FrameCursor value) { batch = value; }

    private FrameTypes requestedFrameType;
    public FrameTypes GetFrameType() { return requestedFrameType; }
    public void SetFrameType(FrameTypes value) { requestedFrameType = value; }

    /// <summary>
    /// This reader has only one path, so it reports itself as active and rejects any change.
    /// </summary>
    public bool GetIsActive() { return true; }
    public void SetIsActive(bool value) { throw new NotSupportedException(); }

    private readonly Guid streamid;
    private readonly Gardalor.Archiving.FrameLink requestedFrameLink;
    private readonly SearchTypes searchType;
    /// <summary>
    /// Set on initialization and advanced on each step, so every call continues from where the
    /// previous one stopped.
    /// </summary>
    Gardalor.Archiving.ArchivePos currentPos;

    public FrameCursor ReadFrames(ReaderSource source, bool forwardNow, double tuplesCount, bool loadPreviousFrame,
                                                                bool includeFrameDepends, int count)
    {
        RawArchiveAccess methods = source.RawSource;

        // Same rule as in ArchiveFrameReader; here it goes to the position requests.
        bool tryGardalor = !forwardNow || includeFrameDepends || (loadPreviousFrame && tuplesCount > 2);

        bool isJpeg = requestedFrameType == FrameTypes.FRAME_JPEG;

        if (GetStatus() == ArchiveReadFramesStatus.Initializing)
        {
            // The first frame at any time near the requested timestamp becomes the starting
            // position.
            var res = methods.RequestFrameAnyTime(streamid, isJpeg, requestedFrameLink.timestmp, tryGardalor);
            if (res == null) return null;
            currentPos = res;
            // The read result is disposed when the block ends, after its frames and dependencies
            // have been placed in the arrays.
            using (var result = methods.TryReadFrame(streamid, isJpeg, res, true))
            {
                if (result == null) return null;
                var len = result.FrameWithDepends.Length;
                var frames = new Gardalor.RealTimeFrameProviding.RawFrameWrapper[len];
                var links = new FrameLink[len];
                for (int i = 0; i < len; i++)
                {
                    frames[i] = result.FrameWithDepends[i];
                    links[i] = new FrameLink(streamid,
                                             frames[i].TimeStamp,
                                             null);
                }
                return new FrameCursor(frames, links, GetStatus() == ArchiveReadFramesStatus.Initializing);
            }
        }
        else
        {
            // A count of 0 returns null at once rather than an empty cursor.
            if (count == 0) return null;

            var rawFrames = new RawFrameWrapper[count];
            var frameLinks = new FrameLink[count];

            var realAqCount = 0;
            // Stops early when no next position or frame exists; count 5 with the third step
            // failing leaves realAqCount at 2.
            for (; realAqCount < count; realAqCount++)
            {
                var nextPos = methods.GetPosNext(streamid, isJpeg, currentPos, forwardNow, tryGardalor);
                if (nextPos == null)
                    break;
                // The position is advanced before reading, so a failed read still moves currentPos
                // past that position.
                currentPos = nextPos;
                using (var frame = methods.TryReadFrame(streamid, isJpeg, nextPos, true))
                {
                    if (frame == null)
                        break;
                    rawFrames[realAqCount] = frame.FrameWrapper;
                    frameLinks[realAqCount] = new FrameLink(streamid,
                                                            rawFrames[realAqCount].TimeStamp,
                                                            null);
                }
            }

            if (realAqCount == 0)
                return null;

            // Trims the buffers to the frames actually read, so the cursor never sees null tail
            // entries.
            var rawFramesResult = new RawFrameWrapper[realAqCount];
            var frameLinksResult = new FrameLink[realAqCount];

            for (int i = 0; i < realAqCount; i++)
            {
                rawFramesResult[i] = rawFrames[i];
                frameLinksResult[i] = frameLinks[i];
            }
            rawFrames = rawFramesResult;
            frameLinks = frameLinksResult;
            // This branch runs only outside Initializing, so the flag passed here is false.
            return new FrameCursor(rawFrames, frameLinks, GetStatus() == ArchiveReadFramesStatus.Initializing);
        }
    }

    /// <summary>
    /// No stream is held between calls; each read result is disposed inside ReadFrames.
    /// </summary>
    public void Dispose()
    {

    }
}
