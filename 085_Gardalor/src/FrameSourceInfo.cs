using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The archive the external sync worker writes the downloaded frames into (ArchiveReplicationWorker.ProcessPendingFrame):
/// whether it takes frames now (false when it is overloaded: the worker pauses) and the batch of frames to save, in their
/// order.
/// </summary>
internal interface FrameSourceInfo
{
	bool CanWriteFrames();

	void WriteFramesToArchive(RawFrameWrapper[] frames);
}
