/*
 * Accepts raw frames one at a time and yields arrays of them through a Try-style query that is
 * told whether the source reached the archive end.
 */
using Gardalor.RealTimeFrameProviding;

internal interface IFrameArchiveSaver
{
    void ProcessFrameForArchiveSave(RawFrameWrapper frame);
    bool QueryFrameForArchiveSave(out RawFrameWrapper[] frames, bool sourceReachEndOfArchive);
}
