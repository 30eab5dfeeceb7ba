using System;

/// <summary>
/// Получатель событий дисков архива. Written from its implementation (issue 25, 085 DiskWriteMonitor.cs),
/// the members of the copy in out 085 Archive.2.2.cs.
/// </summary>
internal interface IDriveEventSink
{
    void OnDriveRemoved(Guid driveId);

    void OnDriveSizeChanged(Guid driveId, long size);

    void OnDriveTimeChanged(Guid driveId, DateTime time);
}
