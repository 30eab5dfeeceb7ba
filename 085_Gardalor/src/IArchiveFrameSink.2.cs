/*
 * Declares pushing raw frames toward archive saving and pulling frame batches back, with a bool
 * result.
 */
using Gardalor.RealTimeFrameProviding;

internal interface IArchiveFrameSink
{
	void ProcessFrameForArchiveSave(RawFrameWrapper frame);

	bool QueryFrameForArchiveSave(out RawFrameWrapper[] frames, bool sourceReachEndOfArchive);
}
