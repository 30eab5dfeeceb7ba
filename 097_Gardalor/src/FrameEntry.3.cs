/*
 * Pairs a frame identifier with its metadata in one internal value type.
 */
using Gardalor.RealTimeFrameProviding;

internal struct FrameEntry
{
    public FrameId frameId;
    public FrameMetadata Metadata;
}
