/*
 * Reads frames for one channel from an archive shot, keeping a cursor between calls. While Status
 * is Initializing, a call finds the position nearest the starting link's timestamp and returns
 * that frame together with its dependent frames. Later calls step from the stored cursor, forward
 * or backward, and return up to a requested number of single frames. Each returned frame is paired
 * with a link built from the channel and the frame's timestamp.
 */
using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

public class ArchiveReadFramesArea : IDisposable, IArchiveReadFramesArea
{
    public ArchiveReadFramesStatus Status { get; set; }
    public ArchiveReadFramesResult Result { get; set; }
    public FrameTypes FrameType { get; set; }
    public bool Continue { get { return true; } set { } }
    /// <summary>
    /// Archive cursor: set by the initial search and moved on each step, so later calls resume
    /// where the previous one stopped.
    /// </summary>
    ArchivePos archPtr;

    readonly Guid Channel;
    readonly FrameLink fromLink;
    readonly Gardalor.NewArchive.SearchTypes searchPosition;

    public ArchiveReadFramesArea(FrameTypes frType, Guid ch, FrameLink fromLink, Gardalor.NewArchive.SearchTypes searchPosition = Gardalor.NewArchive.SearchTypes.ConcreteObject)
    {
        FrameType = frType;
        this.Channel = ch;
        this.fromLink = fromLink;
        this.searchPosition = searchPosition;
        Status = ArchiveReadFramesStatus.Initializing;
    }


    public ArchiveReadFramesResult ReadFrames(ArchiveShot archShot, bool forward, 
        double timeDelta, bool simplifiedReading, bool skipReverseTimeJump, int objectNumber)
    {
        var archPosition = archShot.ReadableArchivePosition;
        RawFrameWrapper[] resFrames;
        FrameLink[] resLinks;
        // Accelerated searching is used for backward reads, when reverse time jumps are skipped,
        // or for simplified reads with timeDelta above 2; for example, a forward simplified read
        // with timeDelta 3 uses it, but one with timeDelta 2 does not.
        bool useAccelInSearching = (!forward) || (skipReverseTimeJump) || (simplifiedReading && timeDelta > 2);
        bool isFrames = this.FrameType == FrameTypes.Frame;
        if (Status == ArchiveReadFramesStatus.Initializing)
        {
            var curPosition = archPosition.GetObjectPosition(this.Channel, isFrames, fromLink.timestmp, useAccelInSearching);
            if (curPosition == null)
                return null;
            // The cursor is stored before the read, so it still points at this position if the
            // read fails and null is returned.
            archPtr = curPosition;
            using (var frame = archPosition.TryReadFrame(this.Channel, isFrames, curPosition, true))
            {
                if (frame == null)
                    return null;

                // The whole FrameWithDepends array is returned, so the caller receives the frame
                // together with the frames it depends on.
                var framesCount = frame.FrameWithDepends.Length;
                resFrames = new RawFrameWrapper[framesCount];
                resLinks = new FrameLink[framesCount];
                for(int i = 0; i < framesCount; i++)
                {
                    resFrames[i] = frame.FrameWithDepends[i];
                    resLinks[i] = new FrameLink(Channel, resFrames[i].TimeStamp, null);
                }
            }
        }
        else
        {
            // A request for zero objects returns null rather than an empty result.
            if (objectNumber == 0)
                return null;
            resFrames = new RawFrameWrapper[objectNumber];
            resLinks = new FrameLink[objectNumber];
            int framesCount;
            for (framesCount = 0; framesCount < objectNumber; framesCount++)
            {
                var curPosition = archPosition.GetNextObjectPosition(this.Channel, isFrames, archPtr, forward, useAccelInSearching);
                if (curPosition == null)
                    break;
                // The cursor moves before the read, so a failed read still leaves the cursor on
                // the position that failed.
                archPtr = curPosition;
               
                using (var frame = archPosition.TryReadFrame(this.Channel, isFrames, curPosition, true))
                {
                    if (frame == null)
                        break;
                    resFrames[framesCount] = frame.FrameWrapper;
                    resLinks[framesCount] = new FrameLink(Channel, resFrames[framesCount].TimeStamp, null);
                }
            }
            if (framesCount == 0)
                return null;
            // Trims the arrays to the frames actually read; for example, with objectNumber 5 and
            // no third position, both arrays shrink to length 2.
            var resFramesCopy = new RawFrameWrapper[framesCount];
            var resLinksCopy = new FrameLink[framesCount];
            for (int i = 0; i < framesCount; i++)
            { 
                resFramesCopy[i] = resFrames[i];
                resLinksCopy[i] = resLinks[i];
            }
            resFrames = resFramesCopy;
            resLinks = resLinksCopy;
        }
        // The last argument is true only when this call ran the initial search branch.
        return new ArchiveReadFramesResult(resFrames, resLinks, Status == ArchiveReadFramesStatus.Initializing);
    }


    #region IDisposable Members

    public void Dispose()
    {
    }

    #endregion
}
