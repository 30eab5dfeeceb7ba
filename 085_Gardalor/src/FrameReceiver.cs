using System;

/// <summary>
/// What the external sync worker asks of the channel's archive before a download
/// (ArchiveReplicationWorker.StartDownload): the time of the last frame it holds, null when it holds none, the point the
/// sync goes on from.
/// </summary>
internal interface FrameReceiver
{
	DateTime? FindTimestampOfLastFrame();
}
