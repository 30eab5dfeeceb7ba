/*
 * Declares a sink that takes single raw frames to save and hands back batches of frames, told
 * whether the source reached archive end.
 */
using System;

internal interface IArchiveFrameSink
{
	void ProcessFrameForArchiveSave(Gardalor.RealTimeFrameProviding.RawFrameWrapper frame);
	Boolean QueryFrameForArchiveSave(out Gardalor.RealTimeFrameProviding.RawFrameWrapper[] frames, Boolean sourceReachEndOfArchive);
}
