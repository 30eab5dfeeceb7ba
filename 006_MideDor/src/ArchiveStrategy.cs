using System;
using System.Collections.Generic;

using Basic.Device.Storage.Archive;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The firmware strategy of CgiArchiveStream.cs (OldFirmwareArchiveStrategy.cs derives from it): the play start, end and
/// fragments that 003's ArchivePlayTimeHelper picks from the recorder's search, and the replay path of the firmware.
/// </summary>
public abstract class ArchiveStrategy : ArchivePlayTimeHelper<ArchiveFragment>
{
    protected readonly bool IsOldFirmware;

    protected ArchiveStrategy(ArchiveSubStreamParameters archiveSubParams, Func<DateTime, DateTime, List<ArchiveFragment>> getArchiveFragments, bool isOldFirmware)
        : base(archiveSubParams, getArchiveFragments)
    {
        IsOldFirmware = isOldFirmware;
    }

    public abstract string GetPlaybackPath(long startTime, long endTime, int channel, bool forward = true);
}
