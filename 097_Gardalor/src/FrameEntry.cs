/*
 * Value pair that links a FrameId to its frame buffer; copying the struct copies the buffer
 * reference, not the buffer.
 */
using Gardalor.RealTimeFrameProviding;

internal struct FrameEntry
{
    public FrameId frameId;
    public IFrameBuffer Buffer;
}
