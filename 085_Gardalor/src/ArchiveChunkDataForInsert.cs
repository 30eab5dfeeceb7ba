using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// A chunk's row in the archive's records (MediaChunk.DataFromSql): the frame's time, id, how many frames before it it
/// needs, its coding and whether its source stream has B-frames.
/// </summary>
internal class ArchiveChunkDataForInsert
{
    public DateTime TimeStamp; // set from its record's header when read back (ArchiveFileReader)
    public readonly FrameId FrameId;
    public int DependenciesCount; // likewise
    public readonly FrameEncodingFormats EncodingFormat;
    public readonly bool IsSourceStreamHasBFrames;

    public ArchiveChunkDataForInsert(DateTime timeStamp, FrameId frameId, int dependenciesCount,
        FrameEncodingFormats encodingFormat, bool isSourceStreamHasBFrames)
    {
        TimeStamp = timeStamp;
        FrameId = frameId;
        DependenciesCount = dependenciesCount;
        EncodingFormat = encodingFormat;
        IsSourceStreamHasBFrames = isSourceStreamHasBFrames;
    }
}
