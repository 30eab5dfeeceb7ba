/*
 * Playback path scheme for recorders flagged as old firmware; the fragment search and range
 * handling come from the base strategy.
 */
using System;
using System.Collections.Generic;

using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

public class OldFirmwareArchiveStrategy : ArchiveStrategy
{
    public OldFirmwareArchiveStrategy(ArchiveSubStreamParameters archiveSubParams, Func<DateTime, DateTime, List<ArchiveFragment>> getArchiveFragments, bool isOldFirmware)
        : base(archiveSubParams, getArchiveFragments, isOldFirmware)
    {
    }

    /// <summary>
    /// E.g. channel 1 with bounds 100 and 200 in Unix seconds gives /c1/b100/e200/replay/.
    /// </summary>
    public override string GetPlaybackPath(long startTime, long endTime, int channel, bool forward = true)
    {
        return string.Format("/c{0}/b{1}/e{2}/replay/", channel, startTime, endTime);
    }
}
