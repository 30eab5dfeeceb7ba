using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Turns a channel's raw frame into the archive's chunk (RawFrameToChunkConverter).
/// </summary>
internal interface IChunkConverter
{
    /// <summary>True and the chunk when the frame could be converted.</summary>
    bool TryConvert(RawFrameWrapper frame, out MediaChunk chunk);
}
