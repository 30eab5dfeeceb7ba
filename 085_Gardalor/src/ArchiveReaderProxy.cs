/*
 * Adapts ArchiveManager2 to the ArchiveReaderBase contract by passing each reader call, with its
 * parameters and out values, straight to the matching manager method. The proxy keeps no state
 * besides the manager reference, so results and failures come from the manager itself. The
 * drive-size query is the only method that does its own work, summing used space over the
 * manager's logic drives.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

using FrameTypes = Gardalor.FrameTypes;

internal class ArchiveReaderProxy : ArchiveReaderBase
{
    /// <summary>
    /// Given by the constructor and never replaced, so every call on this proxy reaches the same
    /// archive manager.
    /// </summary>
    private readonly ArchiveManager2 _archiveManager;

    public ArchiveReaderProxy(ArchiveManager2 archiveManager)
    {
        _archiveManager = archiveManager;
    }

    #region Overrides of ArchiveReaderBase

    public int LoadFrames(
        FrameLink link, int offset, int framesNum, bool forward, bool isCanSkip, double speed, bool isOnlyI, out RawFrameWrapper[] frames,
        out FrameLink[] linksReadArchiveDataHeader)
    {
        return _archiveManager.LoadFrames(link, offset, framesNum, forward, isCanSkip, speed, isOnlyI, out frames, out linksReadArchiveDataHeader);
    }

    /// <summary>
    /// Maps the reader's around-reference query onto GetAdjacentFrameLink, and passes the frame
    /// type, direction and strict flag along as given.
    /// </summary>
    public FrameLink GetAroundRef(FrameLink link, FrameTypes frameType, bool forward, bool strict)
    {
        return _archiveManager.GetAdjacentFrameLink(link, frameType, forward, strict);
    }

    public int LoadFramesWithDepends(
        FrameLink link, int offset, int framesNum, bool forward,
        RawFrameWrapper[] prevFrames, FrameLink[] prevLinks, bool isLoadOnlyI, out int pos, out RawFrameWrapper[] frames, out FrameLink[] links)
    {
        return _archiveManager.LoadFramesWithDepends(link, offset, framesNum, forward, prevFrames, prevLinks, isLoadOnlyI, out pos, out frames, out links);
    }

    /// <summary>
    /// The nullable direction is handed on as is, so a null value is interpreted by
    /// FindLinkNearestToTime, not by this proxy.
    /// </summary>
    public FrameLink RequestPREVRefFrame(Guid objectId, DateTime time, bool? forward, FrameTypes frameType)
    {
        return _archiveManager.FindLinkNearestToTime(objectId, time, forward, frameType);
    }

    /// <summary>
    /// Returns the manager's list itself, so count and direction limits are applied by
    /// FindFrameLinksInRange.
    /// </summary>
    public List<FrameLink> LoadFrameLinks(Guid objectId, DateTime startTime, bool forward, int count, FrameTypes frameType)
    {
        return _archiveManager.FindFrameLinksInRange(objectId, startTime, forward, count, frameType);
    }

    public int GetVideoFragments(Guid objectId, DateTime from, DateTime to, int maxCount, out VideoFragment[] fragments)
    {
        return _archiveManager.GetVideoFragments(objectId, from, to, maxCount, out fragments);
    }

    public long GetTotalDriveSizeMb()
    {
        // Each drive is truncated to whole megabytes before summing, e.g. 1.5 MB and 2.7 MB drives
        // give 1 + 2 = 3, not 4. The divisor is int, so the division follows the type of
        // UsedSize.
        return _archiveManager.DriveCollection.GetLogicDriveEntries().Sum(drive => drive.UsedSize / (1024 * 1024));
    }

    #endregion
}
