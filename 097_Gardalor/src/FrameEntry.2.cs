/*
 * A value-type pairing of a FrameId with a DecodableFrame, held in public fields.
 */
using Gardalor.RealTimeFrameProviding;

internal struct FrameEntry
{
    public FrameId frameId;

    public DecodableFrame decoder;
}
