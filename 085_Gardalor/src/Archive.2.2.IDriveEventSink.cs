// The interface the built DiskWriteMonitor implements.
using System;

internal interface IDriveEventSink {
    void OnDriveRemoved(Guid driveId);
    void OnDriveSizeChanged(Guid driveId, long size);
    void OnDriveTimeChanged(Guid driveId, DateTime time);
}
