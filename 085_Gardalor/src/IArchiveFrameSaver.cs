/*
 * Contract that accepts frames singly and returns batches, with a source-end flag.
 */
using Gardalor.RealTimeFrameProviding;

interface IArchiveFrameSaver
{
	void ProcessFrameForArchiveSave(RawFrameWrapper frame);
	bool QueryFrameForArchiveSave(out RawFrameWrapper[] frames, bool sourceReachEndOfArchive);
}
